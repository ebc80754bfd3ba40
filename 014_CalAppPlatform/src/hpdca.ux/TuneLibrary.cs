namespace hpdca.ux.Tune
{
    using System;
    using System.IO;
    using System.Media;

    public enum TuneTone
    {
        Begin,
        Ding,
        SteadyTone,
        Vox
    }

    /// <summary>
    /// Plays the short signal tones of the calibration steps, synthesised as sine waves.
    /// </summary>
    public static class TuneLibrary
    {
        private const int SampleRate = 22050;
        private static readonly object playLock = new object();
        private static SoundPlayer player;
        private static DateTime playEnd = DateTime.MinValue;

        public static bool IsPlaying
        {
            get { return DateTime.Now < playEnd; }
        }

        public static void Play(TuneTone tone)
        {
            PlayContinuously(tone, 1);
        }

        /// <summary>
        /// Plays the tone once and calls played when it has ended.
        /// </summary>
        public static void Play(TuneTone tone, Action played)
        {
            PlayContinuously(tone, 1);
            TimeSpan left = playEnd - DateTime.Now;
            System.Threading.Tasks.Task.Delay(left > TimeSpan.Zero ? left : TimeSpan.Zero).ContinueWith(task => played());
        }

        /// <summary>
        /// Plays the tone the given number of times in a row, each followed by a short pause.
        /// </summary>
        public static void PlayContinuously(TuneTone tone, int repeat)
        {
            double frequency;
            double seconds;
            GetTone(tone, out frequency, out seconds);
            double pause = 0.2;
            MemoryStream wave = CreateWave(frequency, seconds, pause, repeat);
            lock (playLock)
            {
                StopPlayer();
                player = new SoundPlayer(wave);
                playEnd = DateTime.Now.AddSeconds((seconds + pause) * repeat);
                player.Play();
            }
        }

        public static void Stop()
        {
            lock (playLock)
            {
                StopPlayer();
            }
        }

        private static void StopPlayer()
        {
            if (player != null)
            {
                player.Stop();
                player.Dispose();
                player = null;
            }
            playEnd = DateTime.MinValue;
        }

        private static void GetTone(TuneTone tone, out double frequency, out double seconds)
        {
            switch (tone)
            {
                case TuneTone.Begin:
                    frequency = 660;
                    seconds = 0.4;
                    break;
                case TuneTone.Ding:
                    frequency = 1320;
                    seconds = 0.15;
                    break;
                case TuneTone.SteadyTone:
                    frequency = 440;
                    seconds = 1.0;
                    break;
                default:
                    frequency = 550;
                    seconds = 0.6;
                    break;
            }
        }

        /// <summary>
        /// A 16-bit mono PCM WAV holding the tone and its pause, repeated.
        /// </summary>
        private static MemoryStream CreateWave(double frequency, double seconds, double pause, int repeat)
        {
            int toneSamples = (int)(SampleRate * seconds);
            int pauseSamples = (int)(SampleRate * pause);
            int samples = (toneSamples + pauseSamples) * Math.Max(1, repeat);
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(new[] { 'R', 'I', 'F', 'F' });
            writer.Write(36 + samples * 2);
            writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(SampleRate);
            writer.Write(SampleRate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write(new[] { 'd', 'a', 't', 'a' });
            writer.Write(samples * 2);
            for (int i = 0; i < samples; i++)
            {
                int position = i % (toneSamples + pauseSamples);
                double value = position < toneSamples ? Math.Sin(2 * Math.PI * frequency * position / SampleRate) * 0.5 : 0;
                writer.Write((short)(value * short.MaxValue));
            }
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
