/*
 * Records a voice note into a field's media folder or plays back an existing one, and shows the
 * elapsed time as minutes:seconds:hundredths. Each InitViewModel overload chooses the mode and
 * starts recording or playback at once. StopVoiceRecord or CancelRecord ends a recording.
 * StopPlaying or the player's finish event ends playback. Both paths share _isChronoActivated and
 * _startingTimeTicks: the start methods set them and launch a UI timer, and the stop paths clear
 * the flag so the timer ends on its next tick.
 */
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanraVel.Client.Common.ViewModels.Form
{
    public class VoiceRecorderViewModel : BaseViewModel
    {
        private readonly IFileAccessService _fileAccessService;
        private readonly IDeviceService _deviceService;
        private bool _isChronoActivated;
        /// <summary>
        /// Time of day in ticks at which the current recording or playback started;
        /// RefreshRecordTime measures from it.
        /// </summary>
        private long _startingTimeTicks;
        private readonly ISoundPlayerService _soundService;
        private RecorderMode _mode;
        private bool _isPlayingSound;
        /// <summary>
        /// Holds only the file name without its directory. The stored field value keeps just this
        /// name, and playback and deletion rebuild the path from the field definition.
        /// </summary>
        private string _recordingFileName;
        private string _recordTime;

        public VoiceRecorderViewModel(IFileAccessService fileAccessService, IDeviceService deviceService, ISoundPlayerService soundService)
        {
            _fileAccessService = fileAccessService;
            _deviceService = deviceService;
            _soundService = soundService;
        }

        public RecorderMode Mode
        {
            get => _mode;
            // Only IsRecordingMode is announced, because the view binds to that derived flag.
            private set
            {
                _mode = value;
                RaisePropertyChanged(nameof(IsRecordingMode));
            }
        }

        public bool IsPlayingSound
        {
            get => _isPlayingSound;
            set => Set(ref _isPlayingSound, value);
        }

        public SelvedexObjectFieldModel ObservationField { get; private set; }
        public ListItemValueModel ObservationListItemValue { get; private set; }

        public string RecordTime
        {
            get => _recordTime;
            set => Set(ref _recordTime, value);
        }

        public bool IsRecordingMode => Mode == RecorderMode.Recording;

        /// <summary>
        /// Entry point for a new recording; observationField must not be null because recording
        /// starts immediately and reads its definition.
        /// </summary>
        public void InitViewModel(SelvedexObjectFieldModel observationField)
        {
            // reset UI state
            RecordTime = "00:00:00";

            // init record objects
            ObservationField = observationField;
            ObservationListItemValue = null;
            Mode = RecorderMode.Recording;
            StartVoiceRecordAsync();
        }

        /// <summary>
        /// Entry point for playback of a stored item. The field comes from the item, and playback
        /// starts immediately.
        /// </summary>
        internal void InitViewModel(ListItemValueModel observationListItemValue)
        {
            // reset UI state
            RecordTime = "00:00:00";

            // init record objects
            ObservationListItemValue = observationListItemValue;
            ObservationField = observationListItemValue?.Field;
            Mode = RecorderMode.Playing;
            StartPlaying();
        }

        /// <summary>
        /// The folder is keyed by form definition id and field id and is created on first use, so
        /// the recorder always has a target directory.
        /// </summary>
        public void StartVoiceRecordAsync()
        {
            var formFieldDefinition = ObservationField.FormFieldDefinition;
            var path = _fileAccessService.GetMediaDirectoryPath(formFieldDefinition.FormDefinitionId, formFieldDefinition.Id);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            _recordingFileName = _fileAccessService.GetNewFileName(MediaFileType.AudioRecFile);
            _soundService.StartRecording(Path.Combine(path, _recordingFileName));
            _isChronoActivated = true;
            _startingTimeTicks = DateTime.Now.TimeOfDay.Ticks;
            // A 1 ms interval makes the display update as often as the UI timer allows. The timer
            // keeps repeating while RefreshRecordTime returns true.
            Device.StartTimer(new TimeSpan(TimeSpan.TicksPerMillisecond), RefreshRecordTime);
        }

        /// <summary>
        /// Clearing the flag stops the timer on its next tick. The recorded file is then attached
        /// to the field as a new media value.
        /// </summary>
        public async Task StopVoiceRecord()
        {
            _isChronoActivated = false;
            _soundService.StopRecording();
            ObservationField.AddNewValue(ListItemValueModel.NewMediaItemValue(_recordingFileName));
        }

        /// <summary>
        /// Same shutdown as StopVoiceRecord, but the recorded file is deleted and nothing is added
        /// to the field.
        /// </summary>
        public void CancelRecord()
        {
            _isChronoActivated = false;
            _soundService.StopRecording();
            var fileService = IoCHelper.Instance.GetInstance<IFileAccessService>();
            var formFieldDefinition = ObservationField.FormFieldDefinition;
            fileService.DeleteMediaFileAsync(formFieldDefinition.FormDefinitionId, formFieldDefinition.Id, _recordingFileName);
        }

        public void StartPlaying()
        {
            try
            {
                _isChronoActivated = true;
                _startingTimeTicks = DateTime.Now.TimeOfDay.Ticks;
                Device.StartTimer(new TimeSpan(TimeSpan.TicksPerMillisecond), RefreshRecordTime);
                // When the player reports the end, the flags are reset so the button state updates
                // and the timer stops.
                _soundService.FinishedPlaying += (s, e) =>
                {
                    _soundService.StopPlayingRecord();
                    IsPlayingSound = false;
                    _isChronoActivated = false;
                };
                IsPlayingSound = true;
                // Prefers the field's definition and falls back to the item's. If neither exists,
                // it returns without playing.
                var formFieldDefinition = ObservationField?.FormFieldDefinition ?? ObservationListItemValue?.FormFieldDefinition;
                if (formFieldDefinition == null) return;

                var path = _fileAccessService.GetMediaDirectoryPath(formFieldDefinition.FormDefinitionId, formFieldDefinition.Id);
                _soundService.PlayRecord(Path.Combine(path, ObservationListItemValue.ValueStr));
            }
            catch (Exception ex)
            {
                // Exceptions are reported and swallowed, so a failed playback does not crash the
                // page.
                AppCenterManager.Instance.Report(ex, callerMethod: nameof(StartPlaying));
            }
        }

        public void StopPlaying()
        {
            IsPlayingSound = false;
            _isChronoActivated = false;
            _soundService.StopPlayingRecord();
        }

        /// <summary>
        /// Example: 75,340 ms elapsed gives Minutes 1, Seconds 15 and Milliseconds 340, and 340/10
        /// = 34, so the display shows "01:15:34".
        /// </summary>
        private bool RefreshRecordTime()
        {
            TimeSpan timeSpanElapsed = new TimeSpan(DateTime.Now.TimeOfDay.Ticks - _startingTimeTicks);
            RecordTime = $"{timeSpanElapsed.Minutes:00}:{timeSpanElapsed.Seconds:00}:{timeSpanElapsed.Milliseconds / 10:00}";
            return _isChronoActivated;
        }

        public enum RecorderMode
        {
            Recording,
            Playing,
            // A new recording is in recording mode.
            New = Recording
        }
    }
}
