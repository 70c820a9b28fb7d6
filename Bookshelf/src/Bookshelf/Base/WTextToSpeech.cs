using System;
using System.Threading;

namespace Bookshelf.Base
{
    /// <summary>
    /// Reads text aloud. The speech device is a plain stand-in: speaking lasts as long as the text would take to say
    /// and reports its state changes; no sound is made.
    /// </summary>
    public class WTextToSpeech : IDisposable
    {
        private const int kMillisecondsPerCharacter = 60;
        private Timer fTimer;
        private bool fIsSpeaking;
        private bool fIsPaused;
        private TimeSpan fRemaining;
        private DateTime fDueAt;

        public event EventHandler IsSpeakingChanged;

        public bool IsSpeaking
        {
            get { return fIsSpeaking; }
        }

        public bool IsPaused
        {
            get { return fIsPaused; }
        }

        public bool CanPauseResume
        {
            get { return fIsSpeaking; }
        }

        public void Speak(string inText)
        {
            Stop();
            if (string.IsNullOrEmpty(inText))
            {
                return;
            }
            fIsSpeaking = true;
            fRemaining = TimeSpan.FromMilliseconds(inText.Length * kMillisecondsPerCharacter);
            fDueAt = DateTime.UtcNow + fRemaining;
            fTimer = new Timer(state => Stop(), null, fRemaining, Timeout.InfiniteTimeSpan);
            DoIsSpeakingChanged();
        }

        public void PauseResume()
        {
            if (fIsSpeaking)
            {
                fIsPaused = !fIsPaused;
                if (fIsPaused)
                {
                    fRemaining = fDueAt - DateTime.UtcNow;
                    fTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    fDueAt = DateTime.UtcNow + fRemaining;
                    fTimer.Change(fRemaining < TimeSpan.Zero ? TimeSpan.Zero : fRemaining, Timeout.InfiniteTimeSpan);
                }
                DoIsSpeakingChanged();
            }
        }

        public void Stop()
        {
            if (fTimer != null)
            {
                fTimer.Dispose();
                fTimer = null;
            }
            if (fIsSpeaking)
            {
                fIsSpeaking = false;
                fIsPaused = false;
                DoIsSpeakingChanged();
            }
        }

        internal void DoIsSpeakingChanged()
        {
            EventHandler handler = IsSpeakingChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
