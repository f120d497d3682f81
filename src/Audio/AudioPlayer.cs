/*
 * Plays the song's MP3 or WAV file for the player bar and the sync: WAV through NAudio's
 * WaveFileReader, MP3 through NLayer's managed decoder, and the output through WaveOutEvent. While
 * playing, a timer reports the position about every 50 ms; PlaybackEnded is raised once when the
 * file has been played to its end.
 */
using System;
using System.IO;
using NAudio.Wave;
using NLayer;

namespace CdgCreator.Audio
{
    public class AudioPlayer : IDisposable
    {
        /// <summary>
        /// The decoded file that is open, or null when nothing is loaded; IsLoaded, GetDuration and
        /// GetPosition all test it for null.
        /// </summary>
        private WaveStream reader;
        /// <summary>
        /// Created on the first Play after an Open or a Stop, kept through a pause, and null
        /// otherwise.
        /// </summary>
        private WaveOutEvent output;
        /// <summary>
        /// The interval is in milliseconds. Elapsed fires on a thread-pool thread, so
        /// PositionChanged handlers do not run on the UI thread.
        /// </summary>
        private readonly System.Timers.Timer positionTimer = new System.Timers.Timer(50);

        public event Action<long> PositionChanged;
        public event Action PlaybackEnded;

        public bool IsLoaded => reader != null;
        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }

        public AudioPlayer()
        {
            positionTimer.Elapsed += (s, e) => PositionChanged?.Invoke(GetPosition());
        }

        public bool Open(string path)
        {
            // Releases any earlier file and its output first, so a failed open leaves nothing
            // loaded.
            Close();
            try
            {
                if (Path.GetExtension(path).ToLower() == ".wav")
                    reader = new WaveFileReader(path);
                else
                    reader = new Mp3Stream(path);

                // A file that is empty or cannot be decoded falls through to Close and returns
                // false instead of throwing.
                if (reader.Length > 0)
                    return true;
            }
            catch (Exception)
            {
            }

            Close();
            return false;
        }

        public long GetDuration()
        {
            return reader == null ? 0 : (long)reader.TotalTime.TotalMilliseconds;
        }

        public long GetPosition()
        {
            // Clamped so that the reported position never goes past the duration; a 600 ms file
            // never reports more than 600.
            return reader == null ? 0 : Math.Min((long)reader.CurrentTime.TotalMilliseconds, GetDuration());
        }

        public void Seek(long ms)
        {
            if (reader != null)
                reader.CurrentTime = TimeSpan.FromMilliseconds(ms);
        }

        public void Play()
        {
            if (reader == null) return;

            // After a Stop the output is null, so a new output is initialised from the reader,
            // which Stop has already rewound to zero.
            if (output == null)
            {
                output = new WaveOutEvent();
                output.PlaybackStopped += Output_PlaybackStopped;
                output.Init(reader);
            }

            output.Play();
            IsPlaying = true;
            IsPaused = false;
            positionTimer.Start();
        }

        public void Pause()
        {
            if (!IsPlaying || IsPaused) return;

            output.Pause();
            IsPaused = true;
            positionTimer.Stop();
        }

        public void Resume()
        {
            // Play reuses the output kept during the pause, so playback goes on from where it
            // paused.
            if (IsPaused) Play();
        }

        public void Stop()
        {
            StopOutput();
            if (reader != null) reader.Position = 0;
        }

        public void Close()
        {
            StopOutput();
            reader?.Dispose();
            reader = null;
        }

        public static string FormatTimeShort(long ms)
        {
            // Minutes and seconds, for example 125000 ms gives 02:05. Minutes past 99 take more
            // digits.
            return $"{ms / 60000:D2}:{ms / 1000 % 60:D2}";
        }

        private void StopOutput()
        {
            positionTimer.Stop();
            IsPlaying = false;
            IsPaused = false;
            if (output == null) return;

            // Detached first, so that only the end of the file raises PlaybackEnded
            output.PlaybackStopped -= Output_PlaybackStopped;
            output.Stop();
            output.Dispose();
            output = null;
        }

        private void Output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            // Reached only when the output stops on its own. Stop rewinds the reader and releases
            // the output before PlaybackEnded is raised.
            Stop();
            PlaybackEnded?.Invoke();
        }

        public void Dispose()
        {
            Close();
            positionTimer.Dispose();
        }

        /// <summary>
        /// MP3 file decoded by NLayer to 32-bit float samples.
        /// </summary>
        private class Mp3Stream : WaveStream
        {
            private readonly MpegFile file;
            private readonly WaveFormat format;

            public Mp3Stream(string path)
            {
                file = new MpegFile(path);
                // The decoder gives 32-bit float samples, so the wave format is IEEE float at the
                // file's sample rate and channel count.
                format = WaveFormat.CreateIeeeFloatWaveFormat(file.SampleRate, file.Channels);
            }

            public override WaveFormat WaveFormat => format;
            /// <summary>
            /// WaveStream works out TotalTime and CurrentTime from Length and Position divided by
            /// the format's bytes per second, so these values are read as byte counts.
            /// </summary>
            public override long Length => file.Length;

            public override long Position
            {
                get => file.Position;
                set => file.Position = value;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Returns the number of bytes read. A return of zero at the end of the file is
                // what makes the output stop.
                return file.ReadSamples(buffer, offset, count);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing) file.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
