/*
 * Takes the text and output path from the first two arguments, with defaults, prints the engine
 * version and voice names, directs speech to the file, speaks, and prints the result and status;
 * the exit code is 0 only when Speak returned true.
 */
using System;
using IBM.ECI;

// 示例：打印版本和语音名，把文本朗读到 WAV 文件
// 用法：dotnet run --project 001_IBMECI/example -- "text" out.wav
class Program
{
    static int Main(string[] args)
    {
        string text = args.Length > 0 ? args[0] : "Hello from the ECI speech engine.";
        string file = args.Length > 1 ? args[1] : "out.wav";

        Console.WriteLine("ECI version: " + SpeechEngine.Version);
        using (var engine = new SpeechEngine())
        {
            Console.WriteLine("Voices: " + string.Join(", ", engine.GetVoiceNames()));
            engine.SetOutputFile(file);
            bool spoken = engine.Speak(text);
            Console.WriteLine("Speak returned " + spoken + ", status " + engine.LastError + " (" + engine.ErrorMessage + ")");
            if (spoken)
                Console.WriteLine("Written: " + file + " (" + new System.IO.FileInfo(file).Length + " bytes)");
            return spoken ? 0 : 1;
        }
    }
}
