/*
 * Controls spoken playback: one call toggles play and pause, another stops it, and an event
 * signals speaking-state changes.
 */
using System;
using Bookshelf.Base;

namespace Bookshelf.Shell.Controls
{

    public interface ITextToSpeech
    {

        bool CanPlayPauseSpeak();
        void PlayPauseSpeak();
        bool CanStopSpeak();
        void StopSpeak();

        bool IsSpeaking();
        bool IsPaused();
        event EventHandler<EventArgs> IsSpeakingChanged;
    }
}
