/*
 * Builds the step list of a workflow progress bar from an object's status history plus the steps
 * still ahead. LoadItems first drops the placeholders for upcoming steps. It then adds or updates
 * one completed item per history entry in time order, and last it appends the upcoming steps after
 * the current status. Tapping the first upcoming step passes its workflow status to the form's
 * go-to-status command, which this class exposes as WorkflowGoToNextStepCommand.
 */
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.Workflow;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using System.Collections.Generic;
using LanraVel.Client.Common.Resources;
using Xamarin.Forms.Internals;

namespace LanraVel.Client.Common.ViewModels.Form
{
    public class WorkflowBarViewModel
    {
        private readonly WorkflowModel _workflowDefinition;
        private readonly SelvedexObjectFieldModel _field;
        private SelvedexObjectModel _selvedexObject;
        private string _languageCode;

        public ObservableCollection<WorkflowBarItem> Items { get; set; }
        public Command WorkflowGoToNextStepCommand { get; set; }
        public Command<StepTappedEventArgs> StepViewTappedCommand { get; set; }

        public string WorkflowGoToNextStepCommandText { get; set; } = "TODO TODO";

        public WorkflowBarViewModel(FormViewModel formViewModel, SelvedexObjectFieldModel field)
        {
            _selvedexObject = formViewModel.Source;
            _field = field;
            _languageCode = formViewModel.CodeLanguage;
            _workflowDefinition = _selvedexObject.FormDefinition.Workflow;
            Items = new ObservableCollection<WorkflowBarItem>();
            // The tap handler executes the form's command, so step changes go through the form
            // view model.
            WorkflowGoToNextStepCommand = formViewModel.WorkflowGoToStatusCommand;
            StepViewTappedCommand = new Command<StepTappedEventArgs>(OnStepViewTappedExecuted);
            LoadItems();
        }

        /// <summary>
        /// Only the step marked InProgress reacts, which is the first upcoming step; taps on
        /// completed or later steps are ignored.
        /// </summary>
        private void OnStepViewTappedExecuted(StepTappedEventArgs args)
        {
            var vm = Items[args.Index];
            if (vm.Status != StepStatus.InProgress) return;

            var newWorkflowStatus = _workflowDefinition.GetById(vm.StatusId);
            WorkflowGoToNextStepCommand.Execute(newWorkflowStatus);
        }

        public void LoadItems()
        {
            // Guid.Empty marks an upcoming-step placeholder. They are removed so that
            // AddUpcomingStep rebuilds them for the current status.
            Items.Where(i => i.Id == Guid.Empty).ToList().ForEach(i => Items.Remove(i));

            // History is processed oldest first, so new items are appended in chronological order.
            _selvedexObject.WorkflowStatusHistory.OrderBy(h => h.TimeStampOffset).ForEach(historyItem =>
            {
                // Existing items are matched by history entry id and updated in place, so repeated
                // loads do not duplicate them. SingleOrDefault throws if two items share an id.
                var existingItem = Items.SingleOrDefault(i => i.Id == historyItem.Id);
                var uiItem = existingItem ?? new WorkflowBarItem();
                var status = _workflowDefinition.GetById(historyItem.StatusId);

                uiItem.Id = historyItem.Id;
                uiItem.StatusId = historyItem.StatusId;
                uiItem.StatusTitle = status.StatusName.GetText(_languageCode);
                // Date and time are shown in local time and in the short formats of the current
                // culture.
                uiItem.SecondLine = $"{historyItem.TimeStampOffset.LocalDateTime.ToShortDateString()} - {historyItem.TimeStampOffset.LocalDateTime.ToShortTimeString()}";
                uiItem.ThirdLine = historyItem.ChangeUser;
                uiItem.ProgressValue = 100;
                uiItem.Status = StepStatus.Completed;
                if (existingItem == null)
                {
                    Items.Add(uiItem);
                }
            });

            var lastItem = Items.LastOrDefault();
            if (lastItem != null)
            {
                lastItem.ProgressValue = 100;
                lastItem.Status = StepStatus.Completed;
            }

            AddUpcomingStep();
        }

        /// <summary>
        /// Adds every later status in Order after the current one, skipping any status code that
        /// contains "CANCEL" in any case. Only the first of these is highlighted, marked InProgress
        /// with progress 50; the rest are NotStarted with 0. If the current status is an end
        /// status, nothing is added.
        /// </summary>
        private void AddUpcomingStep()
        {
            var first = true;
            var currentStatus = _selvedexObject.WorkflowStatus;

            // Get next possible status
            if (currentStatus.IsEndStatus) return;
            foreach (var nextStatus in _workflowDefinition.Items.Where(i => i.Order > currentStatus.Order && !i.StatusCode.ToUpper().Contains("CANCEL")).OrderBy(i => i.Order))
            {
                var statusTitle = nextStatus.StatusName.GetText(_languageCode);
                // Reuses a not yet completed item for this status if there is one, otherwise a new
                // item is appended.
                var existingItem = Items.SingleOrDefault(i => i.StatusId == nextStatus.Id && i.Status != StepStatus.Completed);
                var uiItem = existingItem ?? new WorkflowBarItem();
                uiItem.Id = Guid.Empty; // This Id is an indicator, that this is not an already reached step
                uiItem.StatusId = nextStatus.Id;
                uiItem.StatusTitle = statusTitle;
                uiItem.TitleTextDecorations = first ? TextDecorations.Underline : TextDecorations.None;
                uiItem.TitleFontAttributes = first ? FontAttributes.Bold : FontAttributes.None;
                uiItem.TitleColor = first ? Color.FromHex("#529B44") : Color.Black;
                uiItem.SecondLine = first ? ResStrings.TapToSelect_Btn : null;
                uiItem.Status = first ? StepStatus.InProgress : StepStatus.NotStarted;
                uiItem.ProgressValue = first ? 50 : 0;
                if (existingItem == null)
                {
                    Items.Add(uiItem);
                }

                first = false;
            }
        }

        /// <summary>
        /// Bindable state of one step on the bar. Id is empty for upcoming steps, and StatusId
        /// links the step to its workflow status.
        /// </summary>
        public class WorkflowBarItem : BaseViewModel
        {
            private string _statusTitle;
            private TextDecorations _titleTextDecorations;
            private FontAttributes _titleFontAttributes;
            private Color _titleColor;
            private string _secondLine;
            private string _thirdLine;
            private StepStatus _status;
            private int _progressValue;

            public Guid Id { get; set; }
            public Guid StatusId { get; set; }
            public string StatusTitle { get => _statusTitle; set => Set(ref _statusTitle, value); }
            public TextDecorations TitleTextDecorations { get => _titleTextDecorations; set => Set(ref _titleTextDecorations, value); }
            public FontAttributes TitleFontAttributes { get => _titleFontAttributes; set => Set(ref _titleFontAttributes, value); }
            public Color TitleColor { get => _titleColor; set => Set(ref _titleColor, value); }
            public string SecondLine { get => _secondLine; set => Set(ref _secondLine, value); }
            public string ThirdLine { get => _thirdLine; set => Set(ref _thirdLine, value); }
            public StepStatus Status { get => _status; set => Set(ref _status, value); }
            public int ProgressValue { get => _progressValue; set => Set(ref _progressValue, value); }
        }
    }
}
