// Stands in for the step types of Syncfusion's SfStepProgressBar: the step status, the step states
// that a StepStyle applies to, the style of a step's marker and progress line, and the argument
// that a tapped step passes to StepViewTappedCommand.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public enum StepStatus
    {
        NotStarted,
        InProgress,
        Completed
    }

    public enum TitleAlignment
    {
        Bottom,
        Top
    }

    public interface IStepState
    {
    }

    public class CompletedStepState : IStepState
    {
    }

    /// <summary>
    /// The stub defines no state type for not-started steps, unlike the library, which styles them
    /// through NotStartedStepState.
    /// </summary>
    public class InProgressStepState : IStepState
    {
    }

    public class StepStyle : BindableObject
    {
        public static readonly BindableProperty MarkerSizeProperty = Create(nameof(MarkerSize), typeof(double), 24d);
        public static readonly BindableProperty MarkerStrokeWidthProperty = Create(nameof(MarkerStrokeWidth), typeof(double), 1d);
        public static readonly BindableProperty MarkerContentSizeProperty = Create(nameof(MarkerContentSize), typeof(double), 12d);
        public static readonly BindableProperty ProgressLineColorProperty = Create(nameof(ProgressLineColor), typeof(Color), Color.Gray);
        public static readonly BindableProperty MarkerFillColorProperty = Create(nameof(MarkerFillColor), typeof(Color), Color.LightGray);
        public static readonly BindableProperty MarkerContentFillColorProperty = Create(nameof(MarkerContentFillColor), typeof(Color), Color.White);
        public static readonly BindableProperty MarkerStrokeColorProperty = Create(nameof(MarkerStrokeColor), typeof(Color), Color.Gray);

        public double MarkerSize { get => (double)GetValue(MarkerSizeProperty); set => SetValue(MarkerSizeProperty, value); }
        public double MarkerStrokeWidth { get => (double)GetValue(MarkerStrokeWidthProperty); set => SetValue(MarkerStrokeWidthProperty, value); }
        public double MarkerContentSize { get => (double)GetValue(MarkerContentSizeProperty); set => SetValue(MarkerContentSizeProperty, value); }
        public Color ProgressLineColor { get => (Color)GetValue(ProgressLineColorProperty); set => SetValue(ProgressLineColorProperty, value); }
        public Color MarkerFillColor { get => (Color)GetValue(MarkerFillColorProperty); set => SetValue(MarkerFillColorProperty, value); }
        public Color MarkerContentFillColor { get => (Color)GetValue(MarkerContentFillColorProperty); set => SetValue(MarkerContentFillColorProperty, value); }
        public Color MarkerStrokeColor { get => (Color)GetValue(MarkerStrokeColorProperty); set => SetValue(MarkerStrokeColorProperty, value); }

        internal SfStepProgressBar Owner { get; set; }

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(StepStyle), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((StepStyle)bindable).Owner?.RefreshSteps());
    }

    /// <summary>The style for the steps in state T.</summary>
    public class StepStyle<T> : StepStyle where T : IStepState
    {
    }

    public class StepTappedEventArgs : EventArgs
    {
        public StepTappedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}
