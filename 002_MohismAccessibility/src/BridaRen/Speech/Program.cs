/*
 * Wraps a native speech library loaded under the name SpeechHelper, with a console Main that shows
 * the call order. The constructor initializes the engine and throws if that fails. Speak and Stop
 * throw unless the engine is initialized. Close shuts the engine down once and clears the flag,
 * after which Speak and Stop throw again.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using BridaRen.Speech;

namespace BridaRen.Speech
{
    /// <summary>
    /// 语音合成辅助类 - 简化版本
    /// </summary>
    public class SpeechHelper
    {
        private bool _initialized = false;

        // 导入DLL函数
        [DllImport("SpeechHelper", CallingConvention = CallingConvention.StdCall, 
                   CharSet = CharSet.Unicode, EntryPoint = "Init")]
        private static extern bool NativeInit(string path);

        /// <summary>
        /// As with Init, CharSet.Unicode marshals the text as UTF-16, and bool uses the default
        /// four-byte Win32 BOOL marshaling.
        /// </summary>
        [DllImport("SpeechHelper", CallingConvention = CallingConvention.StdCall, 
                   CharSet = CharSet.Unicode, EntryPoint = "Speak")]
        private static extern void NativeSpeak(string text, bool interrupt);

        [DllImport("SpeechHelper", CallingConvention = CallingConvention.StdCall, 
                   EntryPoint = "Stop")]
        private static extern void NativeStop();

        [DllImport("SpeechHelper", CallingConvention = CallingConvention.StdCall, 
                   EntryPoint = "Close")]
        private static extern void NativeClose();

        /// <summary>
        /// 初始化语音引擎
        /// </summary>
        /// <param name="enginePath">引擎路径，null = 自动检测</param>
        public SpeechHelper(string enginePath = null)
        {
            // A null path is passed to the native Init unchanged.
            if (NativeInit(enginePath))
            {
                _initialized = true;
            }
            else
            {
                throw new InvalidOperationException("语音引擎初始化失败");
            }
        }

        /// <summary>
        /// 朗读文本
        /// </summary>
        public void Speak(string text, bool interrupt = true)
        {
            if (!_initialized)
                throw new InvalidOperationException("语音引擎未初始化");

            NativeSpeak(text, interrupt);
        }

        /// <summary>
        /// 停止朗读
        /// </summary>
        public void Stop()
        {
            if (!_initialized)
                throw new InvalidOperationException("语音引擎未初始化");

            NativeStop();
        }

        /// <summary>
        /// 关闭引擎
        /// </summary>
        public void Close()
        {
            // The guard makes a second Close a no-op instead of a second native call.
            if (_initialized)
            {
                NativeClose();
                _initialized = false;
            }
        }
    }
}

// 使用示例
class Program
{
    /// <summary>
    /// Main speaks twice, then calls Stop and Close. Close must come last, since Speak and Stop
    /// throw once it has cleared the flag.
    /// </summary>
    static void Main()
    {
        // 初始化（自动检测路径）
        var speaker = new SpeechHelper();

        // 朗读
        speaker.Speak("你好，这是青石语音组件的.NET调用示例。");
        Thread.Sleep(2000);
        
        // 第二句（不打断之前的，可以排队）
        speaker.Speak("这段文本不会打断之前的朗读。", interrupt: false);
        Thread.Sleep(6000);

        // 停止
        speaker.Stop();
        
        // 关闭
        speaker.Close();
        
        Console.WriteLine("示例运行完毕");
    }
}
