using System;
using System.IO;
using System.Windows.Forms;
using CameraStandIn;
using NUnit.Framework;
using ObleNex.DraveRel;
using ObleNex.DraveRel.UI;

namespace DraveRel.Tests
{
    /// <summary>
    /// Issue 6: Talk and Listen from the popup, the microphone and speaker stand-ins, mu-law.
    /// </summary>
    [TestFixture]
    public class AudioTests
    {
        private string folder;
        private string microphone;
        private string speaker;
        /// <summary>
        /// The samples written to the microphone file, kept so the talk test can compare what the
        /// camera received against their mu-law codes.
        /// </summary>
        private short[] tone;
        /// <summary>
        /// One camera packet of mu-law bytes; the speaker check indexes it modulo 800 because the
        /// packet is looped.
        /// </summary>
        private byte[] cameraAudio;
        private StandInCamera standIn;
        private Finder finder;

        [SetUp]
        public void SetUp()
        {
            Harness.ResetFiles();
            // A GUID-named folder keeps each test's files apart; it is deleted in TearDown.
            folder = Path.Combine(Path.GetTempPath(), "draverel-audio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            // The microphone: 3 s of a 440 Hz tone, 8 kHz 16-bit mono little-endian.
            tone = new short[24000];
            byte[] pcm = new byte[tone.Length * 2];
            for (int i = 0; i < tone.Length; i++)
            {
                tone[i] = (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 8000.0));
                pcm[2 * i] = (byte)tone[i];
                pcm[2 * i + 1] = (byte)(tone[i] >> 8);
            }
            microphone = Path.Combine(folder, "mic.raw");
            File.WriteAllBytes(microphone, pcm);
            speaker = Path.Combine(folder, "speaker.raw");
            Environment.SetEnvironmentVariable("DRAVEREL_MICROPHONE", microphone);
            Environment.SetEnvironmentVariable("DRAVEREL_SPEAKER", speaker);

            // What the camera sends while listening: one 800-byte packet of a 1 kHz tone, looped.
            cameraAudio = new byte[800];
            for (int i = 0; i < cameraAudio.Length; i++)
            {
                // 1000 Hz at 8000 samples per second is 8 samples per cycle, so 800 bytes hold
                // exactly 100 cycles and the loop has no seam.
                short s = (short)(12000 * Math.Sin(2 * Math.PI * 1000 * i / 8000.0));
                // Masking with 0xFFFF turns the signed sample into a table index from 0 to 65535;
                // for example, -1 becomes 65535.
                cameraAudio[i] = MuLawEncoder.pcmToMuLawMap[s & 0xFFFF];
            }
            File.WriteAllBytes(Path.Combine(folder, "listen.ul"), cameraAudio);

            standIn = new StandInCamera("Front door", PopupTests.Password, null);
            standIn.LicenseBytes = new byte[] { 0x40 };
            standIn.TalkAudioFile = Path.Combine(folder, "talk.ul");
            standIn.ListenAudioFile = Path.Combine(folder, "listen.ul");
            standIn.Start();
        }

        [TearDown]
        public void TearDown()
        {
            if (finder != null)
            {
                // A copy is enumerated, so the loop is unaffected if closing a popup changes
                // ActiveStream.
                foreach (ImageStream popup in finder.ActiveStream.ToArray())
                {
                    popup.Close();
                }
                Harness.Exit(finder);
                finder = null;
            }
            standIn.Dispose();
            Environment.SetEnvironmentVariable("DRAVEREL_MICROPHONE", null);
            Environment.SetEnvironmentVariable("DRAVEREL_SPEAKER", null);
            Directory.Delete(folder, true);
        }

        private static long Size(string path)
        {
            // A file not yet created counts as empty, so waits can start before the first write.
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        /// <summary>
        /// True when the file stops growing (at most one packet in flight when asked).
        /// </summary>
        private static bool Stopped(string path)
        {
            // With a predicate that is never true, each Pump runs its whole period. The first lets
            // a packet in flight land, and the second gives any further packet time to grow the
            // file.
            Harness.Pump(() => false, 300);
            long size = Size(path);
            Harness.Pump(() => false, 500);
            return Size(path) == size;
        }

        /// <summary>
        /// The speaker got the camera's packets decoded: the looped packet, sample for sample.
        /// </summary>
        private void AssertSpeakerPlaysCameraAudio()
        {
            // Each 800-byte mu-law packet decodes to 800 16-bit samples, 1600 bytes, so this waits
            // for at least three packets.
            Assert.IsTrue(Harness.Pump(() => Size(speaker) >= 3 * 1600, 5000), "speaker receives audio");
            byte[] played = File.ReadAllBytes(speaker);
            // Stopping at i + 1 skips a trailing half sample if the file is read mid-write.
            for (int i = 0; i + 1 < played.Length; i += 2)
            {
                // Byte 1602, for example, is sample 801, which is byte 1 of the next looped
                // packet.
                short expected = MuLawEncoder.muLawToPcmMap[cameraAudio[(i / 2) % 800]];
                Assert.AreEqual(expected, (short)(played[i] | (played[i + 1] << 8)), "sample " + i / 2);
            }
        }

        [Test]
        public void TalkSendsMicrophoneAndPlaysCameraUntilStopped()
        {
            PopupTests.Register(standIn, out finder, null);
            ImageStream popup = PopupTests.Ring(standIn, finder);
            Button talk = (Button)Harness.Field(popup, "buttonTalk");
            talk.PerformClick();
            Assert.AreEqual("Stop talking", talk.Text);

            string talkFile = standIn.TalkAudioFile;
            // The talk file holds one mu-law byte per sample, so 4000 bytes is half a second at 8
            // kHz; the loop below checks exactly those.
            Assert.IsTrue(Harness.Pump(() => Size(talkFile) >= 5 * 800, 5000), "camera receives talk audio");
            AssertSpeakerPlaysCameraAudio();
            // The microphone's tone, read from its start, arrives as its mu-law encoding, which
            // decodes to the tone within mu-law's step.
            byte[] received = File.ReadAllBytes(talkFile);
            for (int i = 0; i < 4000; i++)
            {
                // The bytes must be equal, not merely close, so talk audio must start at the
                // microphone file's first sample.
                Assert.AreEqual(MuLawEncoder.pcmToMuLawMap[tone[i] & 0xFFFF], received[i], "sample " + i);
            }

            talk.PerformClick();
            Assert.AreEqual("Talk", talk.Text);
            // Talk packets stop first, then the camera reports "listen: off", and then the speaker
            // file stops growing.
            Assert.IsTrue(Stopped(talkFile), "talk packets stop");
            Assert.IsTrue(standIn.WaitForLine("listen: off", 2000));
            Assert.IsTrue(Stopped(speaker), "speaker stops");
        }

        [Test]
        public void ListenPlaysCameraOnlyUntilPopupCloses()
        {
            PopupTests.Register(standIn, out finder, null);
            ImageStream popup = PopupTests.Ring(standIn, finder);
            ((Button)Harness.Field(popup, "buttonListen")).PerformClick();

            AssertSpeakerPlaysCameraAudio();
            // Size gives 0 when the talk file was never created, which is what Listen alone should
            // leave.
            Assert.AreEqual(0, Size(standIn.TalkAudioFile), "no microphone audio sent");

            popup.Close();
            Assert.IsTrue(standIn.WaitForLine("listen: off", 2000));
            Assert.IsTrue(Stopped(speaker), "closing the popup stops the audio");
        }

        [Test]
        public void TalkAndListenDisabledAreNotOffered()
        {
            PopupTests.Register(standIn, out finder, p => { p.EnableTalk = false; p.EnableListen = false; });
            ImageStream popup = PopupTests.Ring(standIn, finder);
            Assert.IsFalse(((Button)Harness.Field(popup, "buttonTalk")).Visible);
            Assert.IsFalse(((Button)Harness.Field(popup, "buttonListen")).Visible);
            Assert.IsTrue(((Button)Harness.Field(popup, "buttonClose")).Visible);
        }

        private static int Logged(string text)
        {
            // Splitting on the text gives one more piece than it has occurrences; two occurrences
            // give three pieces, hence 2.
            return File.Exists(Logger.LogFile) ? File.ReadAllText(Logger.LogFile).Split(new string[] { text }, StringSplitOptions.None).Length - 1 : 0;
        }

        [Test]
        public void CaptureWithoutChannelStopsItselfAndLogs_StartsAgain_FailedSetupReleased()
        {
            // The camera has no connection, so each capture start logs the missing socket and
            // stops itself.
            Camera camera = new Camera(null);
            camera.Name = "Front door";
            Form owner = new Form();
            owner.Show();
            AudioCapture capture = new AudioCapture(camera, owner);
            // The log count must reach 1 and then 2, which shows that the second start ran again
            // after the first stopped.
            foreach (int times in new int[] { 1, 2 })
            {
                // A second start after the stop captures again.
                capture.StartAudioCapture();
                Assert.IsTrue(Harness.Pump(() => Logged("Front door: no sockect connection to camera") == times, 5000), "logged");
                Assert.IsTrue(Harness.Pump(() => Harness.Field(capture, "inputBuffer") == null, 2000), "capture stopped");
            }
            // Without its window the setup fails: logged, and what it built is released.
            owner.Dispose();
            capture.StartAudioCapture();
            Assert.IsTrue(Harness.Pump(() => Logged("Audio capture exception") == 1, 5000), "setup error logged");
            Assert.IsTrue(Harness.Pump(() => Harness.Field(capture, "inputBuffer") == null, 2000), "released");
        }

        [Test]
        public void MuLawTablesAtKnownPoints()
        {
            byte[] encode = MuLawEncoder.pcmToMuLawMap;
            short[] decode = MuLawEncoder.muLawToPcmMap;
            // One entry for each 16-bit sample pattern.
            Assert.AreEqual(65536, encode.Length);
            // Mu-law stores inverted bits, so 0 and -1 differ only in the sign bit, giving 0xFF
            // and 0x7F.
            Assert.AreEqual(0xFF, encode[0]);
            Assert.AreEqual(0x7F, encode[-1 & 0xFFFF]);
            // The clip limits and beyond take the end codes.
            Assert.AreEqual(0x80, encode[32635]);
            Assert.AreEqual(0x80, encode[32767]);
            Assert.AreEqual(0x00, encode[-32635 & 0xFFFF]);
            Assert.AreEqual(0x00, encode[-32768 & 0xFFFF]);
            Assert.AreEqual(0, decode[0xFF]);
            Assert.AreEqual(32124, decode[0x80]);
            Assert.AreEqual(-32124, decode[0x00]);
            // A round trip stays within the step of the sample's segment.
            for (int s = -32635; s <= 32635; s += 7)
            {
                int back = decode[encode[s & 0xFFFF]];
                int segment = 0;
                // The segment is the bit length of (|s| + 0x84) >> 8. For s = 1000 that is 1132 >>
                // 8 = 4, three bits, so the bound is 4 << 3 = 32; s = 0 gives segment 0 and bound
                // 4, and s = 32635 gives segment 7 and bound 512.
                for (int v = (Math.Abs(s) + 0x84) >> 8; v > 0; v >>= 1)
                {
                    segment++;
                }
                Assert.LessOrEqual(Math.Abs(back - s), 4 << segment, "sample " + s);
            }
        }
    }
}
