/*
 * StartNewRecord opens the microphone and starts a background task that streams PCM into the file
 * behind a zeroed header placeholder. StopRecording clears the volatile flag, waits for that task
 * so the header gets written, and then releases the AudioRecord. The loop and StopRecording share
 * _audioRecord and _isRecording, so StopRecording must follow StartNewRecord.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Media;
using LanraVel.Client.Common.Services.Interfaces;

namespace LanraVel.Client.Droid.Services
{
    /// <summary>
    /// Records the microphone as 16-bit mono PCM into a WAV file; the header is written once the
    /// length is known.
    /// </summary>
    public class SoundRecorderService_Droid : ISoundRecorderService
    {
        private const int SampleRate = 44100;
        private const int WavHeaderLength = 44;

        private AudioRecord _audioRecord;
        private Task _recordingTask;
        private volatile bool _isRecording;

        public void StartNewRecord(string audioFilename)
        {
            // The smallest buffer the platform allows for these settings; each Read fills at most
            // this many bytes.
            var bufferSize = AudioRecord.GetMinBufferSize(SampleRate, ChannelIn.Mono, Encoding.Pcm16bit);
            _audioRecord = new AudioRecord(AudioSource.Mic, SampleRate, ChannelIn.Mono, Encoding.Pcm16bit, bufferSize);
            _audioRecord.StartRecording();
            _isRecording = true;
            _recordingTask = Task.Run(() => WriteWavFile(audioFilename, bufferSize));
        }

        public void StopRecording()
        {
            if (_audioRecord == null)
            {
                return;
            }

            _isRecording = false;
            // Waiting before Stop lets the loop finish its last Read and write the header before
            // the recorder is released.
            _recordingTask.Wait();
            _audioRecord.Stop();
            _audioRecord.Release();
            _audioRecord = null;
        }

        private void WriteWavFile(string filePath, int bufferSize)
        {
            using (var writer = new BinaryWriter(File.Create(filePath)))
            {
                // Reserves the 44 header bytes; they are overwritten once the data length is
                // known.
                writer.Write(new byte[WavHeaderLength]);

                var buffer = new byte[bufferSize];
                while (_isRecording)
                {
                    var read = _audioRecord.Read(buffer, 0, buffer.Length);
                    if (read > 0)
                    {
                        writer.Write(buffer, 0, read);
                    }
                }

                // For example, one second of audio is 88200 bytes of data: the file is 88244 bytes
                // long and the RIFF size is 36 + 88200 = 88236.
                var dataLength = (int)writer.BaseStream.Length - WavHeaderLength;
                writer.Seek(0, SeekOrigin.Begin);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataLength);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                // The fmt chunk is 16 bytes long, with format 1 (PCM) and 1 channel.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                // Byte rate is 44100 × 2 = 88200 per second, block align is 2 bytes, and each
                // sample is 16 bits.
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                writer.Write(dataLength);
            }
        }
    }
}
