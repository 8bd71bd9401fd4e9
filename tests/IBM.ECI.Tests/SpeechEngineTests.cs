/*
 * Tests a text-to-speech engine wrapper by making it speak and then checking what it produced: WAV
 * files, how long speech takes, the state it reports, its error codes and the callbacks it fires.
 * Each test speaks into files inside its own temporary folder. SpeakToWav reads the 16-bit samples
 * from one of those files and Peak measures their loudness. Length and loudness are compared
 * against a run at the engine's normal settings, because a changed parameter can only be checked
 * by what it does to the audio. The digital-signal thresholds assume the 11025 Hz rate that the
 * tests treat as the engine's default output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IBM.ECI;
using Xunit;

namespace IBM.ECI.Tests
{
    public class SpeechEngineTests : IDisposable
    {
        private const string Sentence = "The quick brown fox jumps over the lazy dog.";
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets a fresh folder, and
        /// Dispose deletes it together with all the WAV files the test wrote.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("eci").FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>Speaks into a new WAV file and returns its samples.</summary>
        private short[] SpeakToWav(SpeechEngine engine, string text = Sentence)
        {
            // A new GUID name on each call gives every speak in a test its own file, so a file is
            // never read while it still holds an earlier utterance.
            string file = Path.Combine(_dir, Guid.NewGuid() + ".wav");
            Assert.True(engine.SetOutputFile(file));
            Assert.True(engine.Speak(text));
            byte[] bytes = File.ReadAllBytes(file);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            // This assumes the plain 44-byte WAV header followed by 16-bit samples. For example, a
            // file of 22,094 bytes gives (22094 - 44) / 2 = 11,025 samples, which is one second at
            // 11025 Hz.
            var samples = new short[(bytes.Length - 44) / 2];
            Buffer.BlockCopy(bytes, 44, samples, 0, samples.Length * 2);
            return samples;
        }

        private static int Peak(short[] samples)
        {
            int peak = 0;
            foreach (short s in samples)
                peak = Math.Max(peak, Math.Abs((int)s));
            return peak;
        }

        [Fact]
        public void E1_CreateWithDialectsAndDispose()
        {
            var engine = new SpeechEngine();
            Assert.Equal(ECILanguageDialect.eciGeneralAmericanEnglish, engine.LanguageDialect);
            // Disposing twice must not throw. After disposal, both a method (Speak) and a property
            // getter (IsSpeaking) must throw ObjectDisposedException.
            engine.Dispose();
            engine.Dispose();
            Assert.Throws<ObjectDisposedException>(() => engine.Speak("x"));
            Assert.Throws<ObjectDisposedException>(() => engine.IsSpeaking);

            using (var german = new SpeechEngine(ECILanguageDialect.eciStandardGerman))
                Assert.Equal(ECILanguageDialect.eciStandardGerman, german.LanguageDialect);
            // A dialect the engine cannot load makes the constructor throw, rather than giving
            // back an engine that does not work.
            Assert.Throws<InvalidOperationException>(() => new SpeechEngine(ECILanguageDialect.eciCanadianFrench));
        }

        [Fact]
        public void E2_SpeakWritesSpeech()
        {
            using var engine = new SpeechEngine();
            short[] samples = SpeakToWav(engine);
            // About two seconds at 11025 Hz, and not silence.
            Assert.InRange(samples.Length, 11025, 11025 * 6);
            // The peak must be above 1000 out of 32767. Speak returns false for null or empty text
            // instead of throwing.
            Assert.True(Peak(samples) > 1000);
            Assert.False(engine.Speak(null));
            Assert.False(engine.Speak(""));
        }

        [Fact]
        public async System.Threading.Tasks.Task E3_SpeakAsyncPauseStop()
        {
            using var engine = new SpeechEngine();
            engine.ClearInput();
            // Three copies of the sentence keep speech going well past the 500 ms of sleeps, so
            // IsSpeaking is checked while the voice is still mid-utterance.
            var task = engine.SpeakAsync(Sentence + " " + Sentence + " " + Sentence);
            Thread.Sleep(200);
            Assert.True(engine.IsSpeaking);
            Assert.True(engine.Pause(true));
            // A paused engine still counts as speaking; only Stop clears IsSpeaking.
            Thread.Sleep(300);
            Assert.True(engine.IsSpeaking);
            Assert.True(engine.Pause(false));
            var watch = Stopwatch.StartNew();
            Assert.True(engine.Stop());
            Assert.False(engine.IsSpeaking);
            // The awaited task must finish within 2 s and still give true after being stopped. The
            // stopwatch, started just before Stop, shows the task ended in under a second.
            Assert.True(await task.WaitAsync(TimeSpan.FromSeconds(2)));
            Assert.True(watch.ElapsedMilliseconds < 1000);
        }

        [Fact]
        public void E4_VoiceParametersAreHeard()
        {
            using var engine = new SpeechEngine();
            int normalLength = SpeakToWav(engine).Length;
            int normalPeak = Peak(SpeakToWav(engine));
            // One more run at the default settings is kept as a whole. Assert.NotEqual compares
            // the arrays element by element, so a changed pitch or gender must change at least one
            // sample.
            short[] normal = SpeakToWav(engine);

            engine.Speed = 150;
            Assert.Equal(150, engine.Speed);
            // A speed of 150, against 50, must give under three quarters of the normal length. For
            // example, 22,050 normal samples allow at most 22050 * 3 / 4 = 16,537.
            Assert.True(SpeakToWav(engine).Length < normalLength * 3 / 4);
            // Each parameter is set back before the next one is tried, so every comparison against
            // the normal run differs in one setting only. Speed goes back to 50, the value Reset
            // gives in E5.
            engine.Speed = 50;

            engine.Volume = 30;
            Assert.Equal(30, engine.Volume);
            Assert.True(Peak(SpeakToWav(engine)) < normalPeak * 3 / 4);
            engine.Volume = 92;

            engine.PitchBaseline = 10;
            engine.PitchFluctuation = 0;
            Assert.NotEqual(normal, SpeakToWav(engine));
            engine.PitchBaseline = 65;
            engine.PitchFluctuation = 30;

            engine.Gender = 1;
            Assert.NotEqual(normal, SpeakToWav(engine));
            engine.Roughness = 20;
            engine.Breathiness = 40;
            engine.HeadSize = 70;
            // Roughness, breathiness and head size are only read back here, not heard.
            Assert.Equal((1, 20, 40, 70), (engine.Gender, engine.Roughness, engine.Breathiness, engine.HeadSize));
        }

        [Fact]
        public void E5_VoiceModelKeepsUserChanges()
        {
            using var engine = new SpeechEngine();
            engine.Speed = 120;
            engine.VoiceIndex = 2;
            // Choosing voice 2 loads its own pitch baseline (81) and gender (1), but keeps the
            // speed of 120 that the user set before.
            Assert.Equal(2, engine.VoiceIndex);
            Assert.Equal(120, engine.Speed);
            Assert.Equal(81, engine.PitchBaseline);
            Assert.Equal(1, engine.Gender);
            // Valid voice indices run from 0 to 15; 16 and -1 are refused with an exception.
            Assert.Throws<ArgumentOutOfRangeException>(() => engine.VoiceIndex = 16);
            Assert.Throws<ArgumentOutOfRangeException>(() => engine.VoiceIndex = -1);

            Assert.True(engine.Reset());
            Assert.Equal(0, engine.VoiceIndex);
            Assert.Equal(50, engine.Speed);
            engine.VoiceIndex = 3;
            // After Reset, voice 3 brings its head size of 22 but leaves the speed at 50.
            Assert.Equal(50, engine.Speed);
            Assert.Equal(22, engine.HeadSize);
        }

        [Fact]
        public void E6_EngineParameters()
        {
            using var engine = new SpeechEngine();
            engine.SampleRate = 2;
            engine.SynthMode = 1;
            engine.InputType = 0;
            engine.WantPhonemeIndices = true;
            engine.WantWordIndex = true;
            engine.LanguageDialect = ECILanguageDialect.eciBritishEnglish;
            Assert.Equal((2, 1, 0, true, true, ECILanguageDialect.eciBritishEnglish),
                (engine.SampleRate, engine.SynthMode, engine.InputType, engine.WantPhonemeIndices,
                 engine.WantWordIndex, engine.LanguageDialect));
            // eciNumberMode is not set above, and the generic getter reads it as 1.
            Assert.Equal(1, engine.GetEngineParam(ECIParam.eciNumberMode));

            // An unavailable dialect or sample rate is refused and the value stays.
            engine.LanguageDialect = ECILanguageDialect.eciCanadianFrench;
            engine.SampleRate = 7;
            Assert.Equal((2, ECILanguageDialect.eciBritishEnglish), (engine.SampleRate, engine.LanguageDialect));
            // Refused settings leave a nonzero LastError, and ClearErrors sets it back to zero
            // before the recordings below.
            Assert.NotEqual(0, engine.LastError);

            engine.ClearErrors();
            string file = Path.Combine(_dir, "rate.wav");
            engine.SetOutputFile(file);
            engine.Speak("Sample rate.");
            // Offset 24 of a plain WAV header holds the sample rate as a little-endian 32-bit
            // number. SampleRate 2 gives 22050 Hz and 0 gives 8000 Hz. The same output file is
            // rewritten by the second Speak.
            Assert.Equal(22050, BitConverter.ToInt32(File.ReadAllBytes(file), 24));
            engine.SampleRate = 0;
            engine.Speak("Sample rate.");
            Assert.Equal(8000, BitConverter.ToInt32(File.ReadAllBytes(file), 24));
        }

        [Fact]
        public void E7_ErrorsOfAnUnwritableFile()
        {
            using var engine = new SpeechEngine();
            Assert.Equal(0, engine.LastError);
            Assert.Equal("No error", engine.ErrorMessage);
            // The folder "missing" does not exist. The result of SetOutputFile is not checked; the
            // failure shows up when Speak runs, as error 0x10 with a message naming the output
            // file.
            engine.SetOutputFile(Path.Combine(_dir, "missing", "out.wav"));
            Assert.False(engine.Speak(Sentence));
            Assert.Equal(0x10, engine.LastError);
            Assert.Contains("output file", engine.ErrorMessage);
            engine.ClearErrors();
            Assert.Equal(0, engine.LastError);
        }

        [Fact]
        public void E8_VersionVoicesTestPhrase()
        {
            Assert.Contains("espeak-ng", SpeechEngine.Version);
            using var engine = new SpeechEngine();
            // GetVoiceNames gives seven names, yet GetVoiceOfIndex still names index 8. Index 16
            // gives null, the same limit that VoiceIndex enforces in E5.
            Assert.Equal(new[] { "Adult Male 1", "Adult Female 1", "Child 1", "Adult Male 2", "Adult Male 3",
                "Adult Female 2", "Elderly Female 1" }, engine.GetVoiceNames());
            Assert.Equal("Elderly Male 1", engine.GetVoiceOfIndex(8));
            Assert.Null(engine.GetVoiceOfIndex(16));

            string file = Path.Combine(_dir, "test.wav");
            engine.SetOutputFile(file);
            // The loop waits on IsSpeaking before the file size is read, in case TestPhrase
            // returns while speech goes on. More than 11025 bytes means more than a header's worth
            // of audio.
            Assert.True(engine.TestPhrase());
            while (engine.IsSpeaking)
                Thread.Sleep(20);
            Assert.True(new FileInfo(file).Length > 11025);
        }

        [Fact]
        public void E9_DeviceOutputTakesPlaybackTime()
        {
            using var engine = new SpeechEngine();
            int samples = SpeakToWav(engine, "One two three.").Length;
            Assert.False(engine.SetOutputDevice(3));
            Assert.True(engine.SetOutputDevice(0));
            var watch = Stopwatch.StartNew();
            Assert.True(engine.Speak("One two three."));
            // Device output must take about as long as the audio lasts. For example, 16,538
            // samples is 1.5 s, so Speak must block for between 1.2 s and 2.5 s.
            Assert.InRange(watch.Elapsed.TotalSeconds, samples / 11025.0 * 0.8, samples / 11025.0 + 1);
        }

        [Fact]
        public void E10_CallbackReceivesIndexReplies()
        {
            using var engine = new SpeechEngine();
            var messages = new List<(int Msg, int Param)>();
            // The callback records each message code together with its parameter and returns 1,
            // which lets speech carry on.
            ECICallbackDelegate callback = (h, msg, lParam, data) =>
            {
                messages.Add((msg, lParam));
                return 1;
            };
            engine.RegisterCallback(callback);
            SpeakToWav(engine, "one two three");
            // Without any index requests, the callback is never called.
            Assert.Empty(messages);

            engine.WantWordIndex = true;
            SpeakToWav(engine, "one two three");
            // Word index messages have code 4, and their parameter is the 1-based character
            // position where each word starts: "one two three" begins words at 1, 5 and 9.
            Assert.Equal(new[] { (4, 1), (4, 5), (4, 9) }, messages);

            messages.Clear();
            engine.WantWordIndex = false;
            engine.WantPhonemeIndices = true;
            SpeakToWav(engine, "one");
            Assert.NotEmpty(messages);
            // Phoneme indices arrive only as message code 3.
            Assert.All(messages, m => Assert.Equal(3, m.Msg));

            // A callback answering abort stops the speech.
            ECICallbackDelegate abort = (h, msg, lParam, data) => 2;
            engine.RegisterCallback(abort);
            engine.WantWordIndex = true;
            int full = SpeakToWav(engine, Sentence).Length;
            // The abort callback is called on the first word index, so the sentence ends at under
            // half a second, 11025 / 2 = 5,512 samples.
            Assert.True(full < 11025 / 2);
            // GC.KeepAlive keeps the first delegate reachable until this point, so it cannot be
            // collected while the engine may still call it.
            GC.KeepAlive(callback);
        }
    }
}
