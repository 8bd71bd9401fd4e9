/*
 * Declares the ibmeci native entry points with the stdcall convention, with the integer codes they
 * take and the callback type the engine can invoke. A handle from eciNew or eciNewEx is the first
 * argument of every other entry point here except eciVersion, until it goes to eciDelete. The
 * enums are cast to int for the param, voice-param and language arguments. Text results come back
 * through a caller-allocated IntPtr buffer, and string arguments are marshalled as ANSI.
 */
using System;
using System.Runtime.InteropServices;

namespace IBM.ECI
{
    /// <summary>
    /// ECI 引擎参数（数值与 SDK 的 eci.h 一致）
    /// </summary>
    public enum ECIParam
    {
        /// <summary>
        /// Codes 4, 6 and 11 have no member; the declarations take a plain int, so such a code can
        /// still be passed by casting.
        /// </summary>
        eciSynthMode = 0,
        eciInputType = 1,
        eciTextMode = 2,
        eciDictionary = 3,
        eciSampleRate = 5,
        eciWantPhonemeIndices = 7,
        eciRealWorldUnits = 8,
        eciLanguageDialect = 9,
        eciNumberMode = 10,
        eciWantWordIndex = 12,
        eciNumDeviceBlocks = 13,
        eciSizeDeviceBlocks = 14,
        eciNumPrerollDeviceBlocks = 15,
        eciSizePrerollDeviceBlocks = 16,
        /// <summary>
        /// This is one more than the highest code above (16), so it bounds the range of codes;
        /// because of the gaps there are only 14 members below it.
        /// </summary>
        eciNumParams = 17
    }

    /// <summary>
    /// ECI 语音参数（数值与 SDK 的 eci.h 一致）
    /// </summary>
    public enum ECIVoiceParam
    {
        eciGender = 0,
        eciHeadSize = 1,
        eciPitchBaseline = 2,
        eciPitchFluctuation = 3,
        eciRoughness = 4,
        eciBreathiness = 5,
        eciSpeed = 6,
        eciVolume = 7,
        /// <summary>
        /// This is one more than eciVolume (7), and codes 0 to 7 have no gaps, so it also equals
        /// the count of voice parameters.
        /// </summary>
        eciNumVoiceParams = 8
    }

    /// <summary>
    /// ECI 语言方言（数值与 SDK 的 eci.h 一致）
    /// </summary>
    public enum ECILanguageDialect
    {
        /// <summary>
        /// Names for one language share the upper 16 bits (0x0001 for both English members, 0x0006
        /// for every Mandarin member), and the lower bits tell the variants apart.
        /// </summary>
        NODEFINEDCODESET = 0x00000000,
        eciGeneralAmericanEnglish = 0x00010000,
        eciBritishEnglish = 0x00010001,
        eciCastilianSpanish = 0x00020000,
        eciMexicanSpanish = 0x00020001,
        eciStandardFrench = 0x00030000,
        eciCanadianFrench = 0x00030001,
        eciStandardGerman = 0x00040000,
        eciStandardItalian = 0x00050000,
        eciMandarinChinese = 0x00060000,
        /// <summary>
        /// This is an alias with the same value, like the GB, Big5 and SJIS aliases below, so
        /// Enum.ToString on such a value may give either name; compare values, not names.
        /// </summary>
        eciMandarinChineseGB = eciMandarinChinese,
        eciMandarinChinesePinYin = 0x00060100,
        eciMandarinChineseUCS = 0x00060800,
        eciTaiwaneseMandarin = 0x00060001,
        eciTaiwaneseMandarinBig5 = eciTaiwaneseMandarin,
        eciTaiwaneseMandarinZhuYin = 0x00060101,
        eciTaiwaneseMandarinPinYin = 0x00060201,
        eciTaiwaneseMandarinUCS = 0x00060801,
        eciBrazilianPortuguese = 0x00070000,
        eciStandardJapanese = 0x00080000,
        eciStandardJapaneseSJIS = eciStandardJapanese,
        eciStandardJapaneseUCS = 0x00080800,
        eciStandardFinnish = 0x00090000,
        eciStandardKorean = 0x000A0000
    }

    /// <summary>
    /// 引擎回调：hEngine、消息（0 波形缓冲，1 音素缓冲，2 索引，3 音素索引，4 单词索引）、
    /// lParam、用户数据；返回 0 未处理，1 已处理，2 中止
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int ECICallbackDelegate(IntPtr hEngine, int msg, int lParam, IntPtr pData);

    /// <summary>
    /// ibmeci 原生函数，签名与参数顺序与 SDK 的 eci.h 一致
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The name has no extension; DllImport probing adds the platform's prefix and suffix, so
        /// ibmeci.dll on Windows and libibmeci.so on Linux are both found.
        /// </summary>
        private const string Dll = "ibmeci";

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr eciNew();

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr eciNewEx(int language);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr eciDelete(IntPtr hEngine);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciReset(IntPtr hEngine);

        /// <summary>
        /// The version text goes into buffer, not the return value, so the caller allocates
        /// unmanaged memory first, reads the string back and frees it afterwards.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern void eciVersion(IntPtr buffer);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciProgStatus(IntPtr hEngine);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern void eciErrorMessage(IntPtr hEngine, IntPtr buffer);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern void eciClearErrors(IntPtr hEngine);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciTestPhrase(IntPtr hEngine);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciGetParam(IntPtr hEngine, int param);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciSetParam(IntPtr hEngine, int param, int value);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciCopyVoice(IntPtr hEngine, int voiceFrom, int voiceTo);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciGetVoiceName(IntPtr hEngine, int voice, IntPtr buffer);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciGetVoiceParam(IntPtr hEngine, int voice, int param);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciSetVoiceParam(IntPtr hEngine, int voice, int param, int value);

        /// <summary>
        /// CharSet.Ansi passes the text as a null-terminated string in the ANSI code page on
        /// Windows and as UTF-8 elsewhere; characters the code page lacks may be replaced.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int eciAddText(IntPtr hEngine, string text);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciSynthesize(IntPtr hEngine);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciClearInput(IntPtr hEngine);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciStop(IntPtr hEngine);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciSpeaking(IntPtr hEngine);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciSynchronize(IntPtr hEngine);

        /// <summary>
        /// The path is marshalled like the text in eciAddText, so on Windows characters outside the
        /// ANSI code page may not reach the engine intact.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int eciSetOutputFilename(IntPtr hEngine, string filename);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciSetOutputDevice(IntPtr hEngine, int deviceNumber);

        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern int eciPause(IntPtr hEngine, int on);

        /// <summary>
        /// The marshaller keeps the delegate alive only during this call; the caller must hold its
        /// own reference while the engine may call back, or the garbage collector can reclaim it.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
        public static extern void eciRegisterCallback(IntPtr hEngine, ECICallbackDelegate callback, IntPtr pData);
    }
}
