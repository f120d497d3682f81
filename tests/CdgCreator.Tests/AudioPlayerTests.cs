/*
 * Tests the audio player against short silent WAV files written to a temporary folder, and against
 * an MP3 tone in the Data folder next to the test assembly. xUnit builds a new instance for each
 * test, so each test gets its own folder and player, and Dispose removes both. Tests in the
 * assembly run one at a time, and several of them wait on real playback time.
 */
using System;
using System.IO;
using System.Threading;
using CdgCreator.Audio;
using NAudio.Wave;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CdgCreator.Tests
{
    public class AudioPlayerTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly AudioPlayer player = new AudioPlayer();

        private string WriteWav(int milliseconds)
        {
            string path = Path.Combine(folder, "song.wav");
            using (var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1)))
            {
                // 8000 samples a second at 2 bytes each, so 1000 ms is 16000 zero bytes.
                writer.Write(new byte[8000 * 2 * milliseconds / 1000], 0, 8000 * 2 * milliseconds / 1000);
            }
            return path;
        }

        [Fact]
        public void OpensWavAndMp3WithTheirDurations()
        {
            Assert.True(player.Open(WriteWav(1000)));
            // The WAV duration is exact: 16000 bytes at 16000 bytes a second is 1000 ms.
            Assert.Equal(1000, player.GetDuration());

            // lame pads the 1 s tone to whole frames
            Assert.True(player.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "tone.mp3")));
            Assert.InRange(player.GetDuration(), 1000, 1200);
            Assert.True(player.IsLoaded);
        }

        [Fact]
        public void TextFileIsNotAudio()
        {
            string path = Path.Combine(folder, "notes.mp3");
            File.WriteAllText(path, "[00:01.00] not a song\n");
            Assert.False(player.Open(path));
            Assert.False(player.IsLoaded);
        }

        [Fact]
        public void PlaysToTheEndOnce()
        {
            player.Open(WriteWav(600));
            long last = -1;
            int ended = 0;
            var done = new ManualResetEventSlim();
            player.PositionChanged += ms => last = Math.Max(last, ms);
            player.PlaybackEnded += () => { ended++; done.Set(); };

            player.Play();
            Assert.True(done.Wait(5000));
            // The extra wait gives a second PlaybackEnded time to show up if it were raised.
            Thread.Sleep(200);
            Assert.Equal(1, ended);
            // Positions are clamped to the duration, so none of them goes past 600.
            Assert.InRange(last, 1, 600);
            Assert.False(player.IsPlaying);
        }

        [Fact]
        public void PauseHoldsResumeGoesOnStopReturnsToZero()
        {
            player.Open(WriteWav(3000));
            player.Play();
            Thread.Sleep(300);
            player.Pause();
            Thread.Sleep(100);
            // IsPlaying stays true while the player is paused.
            Assert.True(player.IsPlaying && player.IsPaused);
            long held = player.GetPosition();
            Assert.True(held > 0);
            Thread.Sleep(300);
            Assert.Equal(held, player.GetPosition());

            player.Resume();
            Thread.Sleep(300);
            Assert.False(player.IsPaused);
            Assert.True(player.GetPosition() > held);

            player.Stop();
            Assert.Equal(0, player.GetPosition());
            Assert.False(player.IsPlaying);
        }

        public void Dispose()
        {
            player.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
