/*
 * Plays four configurable WAV sounds without blocking the caller. Sounds exposes write-only path
 * setters and play methods, and each sound is backed by its own ThreadedGatedSoundPlayer. A player
 * runs each request on a BackgroundWorker and plays it synchronously while holding its syncRoot,
 * so requests for the same sound play one after another. It drops a new request when two are
 * already pending. Each player has its own lock, so different sounds can overlap, except that
 * PlaySeries first waits on the read-one player's lock.
 */
using System;
using System.ComponentModel;
using System.Media;
using static Cal.CalIO.ThreadedGatedSoundPlayer;
using static Cal.CalIO.Sounds;
using System.Threading;

namespace Cal.CalIO
{
    public class Sounds
    {
        private static ThreadedGatedSoundPlayer readOnePlayer = new ThreadedGatedSoundPlayer();
        private static ThreadedGatedSoundPlayer readIncreasePlayer = new ThreadedGatedSoundPlayer();
        private static ThreadedGatedSoundPlayer readDecreasePlayer = new ThreadedGatedSoundPlayer();
        private static ThreadedGatedSoundPlayer seriesCompletePlayer = new ThreadedGatedSoundPlayer();

        public static string ReadOnePath { set { readOnePlayer.WavPath = value; } }

        public static string SeriesCompletePath { set { seriesCompletePlayer.WavPath = value; } }

        public static string ReadIncreasePath { set { readIncreasePlayer.WavPath = value; } }

        public static string ReadDecreasePath { set { readDecreasePlayer.WavPath = value; } }

        public static void PlayReadIncrease()
        {
            readIncreasePlayer.PlaySound();
        }

        public static void PlayReadDecrease()
        {
            readDecreasePlayer.PlaySound();
        }

        public static void PlayReadOne()
        {
            readOnePlayer.PlaySound();
        }

        public static void PlaySeries()
        {
            // The read-one worker holds this lock for the whole of PlaySync, so this call waits
            // until any read-one sound that is playing has finished. PlaySound itself returns as
            // soon as the worker is started.
            lock(readOnePlayer.syncRoot)
            {
                seriesCompletePlayer.PlaySound();
            }
        }
    }

    public class ThreadedGatedSoundPlayer : IDisposable
    {
        /// <summary>
        /// Guards the SoundPlayer field. It is held for the entire synchronous playback, so a
        /// WavPath change waits for the current sound to end.
        /// </summary>
        internal object syncRoot = new object();
        private SoundPlayer readOnePlayer;
        /// <summary>
        /// Counts requests that have been accepted but have not yet completed.
        /// </summary>
        private int soundsQueue = 0;

        public string WavPath 
        {
            set
            {
                lock (syncRoot)
                {
                    readOnePlayer = new SoundPlayer(value);
                }
            }
        }

        public void PlaySound()
        {
             // Trace: the first call raises the count to 1 and plays. A second call during
             // playback raises it to 2 and its worker waits on syncRoot. A third call reaches 3,
             // is decremented again, and is dropped.
             Interlocked.Increment(ref soundsQueue);

            // If this sound is too far back in the queue, don't play it
            if (soundsQueue <= 2)
            {
                using (BackgroundWorker soundBackground = new BackgroundWorker())
                {
                    soundBackground.DoWork += soundBackground_DoWork;
                    soundBackground.RunWorkerCompleted += soundBackground_RunWorkerCompleted;
                    // RunWorkerAsync returns immediately; DoWork runs on a thread-pool thread.
                    soundBackground.RunWorkerAsync();
                }
            }
            else
            {
                Interlocked.Decrement(ref soundsQueue);
            }
        }

        void soundBackground_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (syncRoot)
            {
                // If WavPath was never set there is no player, so the request finishes silently
                // and still releases its slot.
                if (readOnePlayer != null)
                {
                    try
                    {
                        readOnePlayer.PlaySync();                        
                    }
                    catch
                    {
                        // Ignore errors playing sounds
                    }
                }
            }
        }

        void soundBackground_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after playback ends or fails and frees a queue slot for later requests.
            Interlocked.Decrement(ref soundsQueue);
        }

        #region IDisposable Support
        
        private bool disposedValue = false;        

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (readOnePlayer != null)
                    {
                        readOnePlayer.Dispose();
                    }
                }
            }
            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ThreadedGatedSoundPlayer()
        {
            Dispose(false);
        }
        #endregion
       
    }
}
