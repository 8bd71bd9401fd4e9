/*
 * Runs SpeechHelper through speak, queued speak, stop and a double close, then checks the lines
 * logged to the file named by SPEECHHELPER_LOG and that calls after closing throw.
 */
using System;
using System.IO;
using BridaRen.Speech;
using Xunit;

namespace MohismAccessibility.Tests
{
    public class SpeechHelperTests
    {
        [Fact]
        public void H1_SpeakStopClose()
        {
            string log = Path.GetFullPath(Environment.GetEnvironmentVariable("SPEECHHELPER_LOG"));
            // Deleting first keeps earlier runs' entries out of the expected log.
            File.Delete(log);
            var speaker = new SpeechHelper();
            speaker.Speak("你好");
            speaker.Speak("排队", interrupt: false);
            speaker.Stop();
            speaker.Close();
            // The expected log holds one Close line, so this second Close must not write one.
            speaker.Close();
            Assert.Equal(new[] { "Init ", "Speak 1 你好", "Speak 0 排队", "Stop", "Close" }, File.ReadAllLines(log));
            Assert.Throws<InvalidOperationException>(() => speaker.Speak("x"));
            Assert.Throws<InvalidOperationException>(() => speaker.Stop());
        }
    }
}
