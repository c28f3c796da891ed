// Stands in for Mono.Android's Android.Media: the stand-in device's microphone hears silence (AudioRecord
// hands out silent samples in real time), and MediaPlayer plays a WAV file for its length (there is no
// speaker), then raises Completion on the main looper.
using System;
using System.IO;
using System.Threading;
using Android.OS;

namespace Android.Media
{
    public enum AudioSource { Mic = 1 }

    public enum ChannelIn { Mono = 16 }

    public enum Encoding { Pcm16bit = 2 }

    public class AudioRecord : Java.Lang.Object
    {
        private readonly int _bytesPerSecond;
        private bool _recording;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            // Only the sample rate is used, so the source, the channel setting, the format and the
            // buffer size have no effect, while Android records with them.
            _bytesPerSecond = sampleRateInHz * 2;
        }

        /// <summary>
        /// Computed from the sample rate alone, while Android asks the device's audio hardware.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat) => sampleRateInHz / 10 * 2;

        public void StartRecording() => _recording = true;

        /// <summary>Blocks for as long as the samples take to record, as a microphone does.</summary>
        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            if (!_recording)
            {
                return -3;
            }

            Thread.Sleep(sizeInBytes * 1000 / _bytesPerSecond);
            Array.Clear(audioData, offsetInBytes, sizeInBytes);
            return sizeInBytes;
        }

        public void Stop() => _recording = false;

        public void Release() => _recording = false;
    }

    public class MediaPlayer : Java.Lang.Object
    {
        private string _path;
        private Timer _timer;
        private DateTime _startedAt;
        private int _position;

        public event EventHandler Completion;

        public int Duration { get; private set; }

        public bool IsPlaying => _timer != null;

        public int CurrentPosition => IsPlaying ? Math.Min(Duration, _position + (int)(DateTime.UtcNow - _startedAt).TotalMilliseconds) : _position;

        public void SetDataSource(string path) => _path = path;

        /// <summary>Reads the WAV header for the length; anything that is not a PCM WAV file fails as on Android.</summary>
        public void Prepare()
        {
            using (var reader = new BinaryReader(File.OpenRead(_path)))
            {
                // Only PCM WAV files can be prepared here, while Android's MediaPlayer also plays
                // compressed formats such as MP3.
                if (new string(reader.ReadChars(4)) != "RIFF" || reader.ReadInt32() < 0 || new string(reader.ReadChars(4)) != "WAVE")
                {
                    throw new Java.IO.IOException("Prepare failed.: status=0x1");
                }

                int byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    var chunk = new string(reader.ReadChars(4));
                    var size = reader.ReadInt32();
                    if (chunk == "fmt ")
                    {
                        reader.ReadBytes(8);
                        byteRate = reader.ReadInt32();
                        reader.ReadBytes(size - 12);
                    }
                    else if (chunk == "data" && byteRate > 0)
                    {
                        Duration = (int)(size * 1000L / byteRate);
                        return;
                    }
                    else
                    {
                        reader.ReadBytes(size);
                    }
                }

                throw new Java.IO.IOException("Prepare failed.: status=0x1");
            }
        }

        public void Start()
        {
            if (IsPlaying)
            {
                return;
            }

            var handler = new Handler(Looper.MainLooper);
            _startedAt = DateTime.UtcNow;
            _timer = new Timer(_ => handler.Post(() =>
            {
                StopTimer();
                _position = Duration;
                Completion?.Invoke(this, EventArgs.Empty);
            }), null, Math.Max(0, Duration - _position), Timeout.Infinite);
        }

        public void Pause()
        {
            _position = CurrentPosition;
            StopTimer();
        }

        public void Stop()
        {
            StopTimer();
            _position = 0;
        }

        public void Release() => StopTimer();

        private void StopTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
