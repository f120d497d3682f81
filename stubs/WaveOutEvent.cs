/*
 * Stand-in for the sound device: replaces NAudio.WinMM's WaveOutEvent where winmm.dll is absent
 * (the build compiles it instead of that package when not on Windows). It reads the provider on a
 * background thread at the pace its wave format gives and discards the data, so playback time,
 * pause and the end of the file behave as with a device, but nothing is heard.
 */
using System;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveOutEvent : IDisposable
    {
        private IWaveProvider provider;
        private volatile PlaybackState state = PlaybackState.Stopped;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(IWaveProvider waveProvider)
        {
            provider = waveProvider;
        }

        public void Play()
        {
            if (state == PlaybackState.Stopped)
            {
                state = PlaybackState.Playing;
                new Thread(PlaybackThread) { IsBackground = true }.Start();
            }
            state = PlaybackState.Playing;
        }

        public void Pause()
        {
            if (state == PlaybackState.Playing) state = PlaybackState.Paused;
        }

        public void Stop()
        {
            state = PlaybackState.Stopped;
        }

        public void Dispose()
        {
            Stop();
        }

        private void PlaybackThread()
        {
            // 50 ms of audio, whole sample frames
            WaveFormat format = provider.WaveFormat;
            int blockBytes = Math.Max(format.BlockAlign, format.AverageBytesPerSecond / 20 / format.BlockAlign * format.BlockAlign);
            byte[] buffer = new byte[blockBytes];

            while (state != PlaybackState.Stopped)
            {
                if (state == PlaybackState.Playing && provider.Read(buffer, 0, buffer.Length) == 0)
                {
                    state = PlaybackState.Stopped;
                    PlaybackStopped?.Invoke(this, new StoppedEventArgs(null));
                    return;
                }
                Thread.Sleep(1000 * blockBytes / format.AverageBytesPerSecond);
            }
        }
    }
}
