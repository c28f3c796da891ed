/*
 * Contract for recording audio to a file and for playing, pausing, resuming and stopping a
 * recording. FinishedPlaying is a settable handler property, not an event.
 */
using System;
namespace LanraVel.Client.Common.Services.Interfaces
{
    public interface ISoundPlayerService
    {
        EventHandler FinishedPlaying { get; set; }

        void PlayRecord(string audioFileName);

        // Audio Recording
        void StartRecording(string filePath);

        void StopRecording();

        void StopPlayingRecord();

        void PausePlayingRecord();

        void ResumePlayingRecord();
    }
}
