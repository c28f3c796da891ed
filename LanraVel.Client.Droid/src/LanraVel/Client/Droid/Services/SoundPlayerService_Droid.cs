/*
 * Keeps at most one MediaPlayer. PlayRecord releases the previous player, then prepares and starts
 * a new one synchronously. Pause and resume act on the current player and do nothing when there is
 * none. Recording calls pass straight to a private recorder instance.
 */
using System;
using Android.Media;
using LanraVel.Client.Common.Services.Interfaces;

namespace LanraVel.Client.Droid.Services
{
    /// <summary>
    /// Plays records back with MediaPlayer; recording goes through its own WAV recorder.
    /// </summary>
    public class SoundPlayerService_Droid : ISoundPlayerService
    {
        private readonly SoundRecorderService_Droid _recorder = new SoundRecorderService_Droid();
        private MediaPlayer _mediaPlayer;

        public EventHandler FinishedPlaying { get; set; }

        public void PlayRecord(string audioFileName)
        {
            // Stops and releases any earlier player, so two records never play at once.
            StopPlayingRecord();

            _mediaPlayer = new MediaPlayer();
            // Raised when playback reaches the end of the file.
            _mediaPlayer.Completion += (s, e) => FinishedPlaying?.Invoke(this, EventArgs.Empty);
            _mediaPlayer.SetDataSource(audioFileName);
            _mediaPlayer.Prepare();
            _mediaPlayer.Start();
        }

        public void StartRecording(string filePath)
        {
            _recorder.StartNewRecord(filePath);
        }

        public void StopRecording()
        {
            _recorder.StopRecording();
        }

        public void StopPlayingRecord()
        {
            if (_mediaPlayer == null)
            {
                return;
            }

            _mediaPlayer.Stop();
            _mediaPlayer.Release();
            // Cleared so pause and resume become no-ops until the next PlayRecord.
            _mediaPlayer = null;
        }

        public void PausePlayingRecord()
        {
            _mediaPlayer?.Pause();
        }

        public void ResumePlayingRecord()
        {
            _mediaPlayer?.Start();
        }
    }
}
