/*
 * Starts a new record under an audio file name and stops recording.
 */
namespace LanraVel.Client.Common.Services.Interfaces
{
    public interface ISoundRecorderService
    {
        void StartNewRecord(string audioFilename);

        void StopRecording();
    }
}
