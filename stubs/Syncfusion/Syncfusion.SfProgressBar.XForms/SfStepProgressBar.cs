// Stands in for Syncfusion's SfStepProgressBar and StepView: a Xamarin.Forms layout that takes its
// steps as children (BindableLayout items) and puts them side by side (or one under the other);
// each step shows a marker styled by its status, the progress line to the next step filled to its
// ProgressValue (percent), and its title. Tapping a step runs StepViewTappedCommand with the
// step's index.
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfStepProgressBar : Layout<View>
    {
        public static readonly BindableProperty TitleAlignmentProperty = Create(nameof(TitleAlignment), typeof(TitleAlignment), TitleAlignment.Bottom);
        public static readonly BindableProperty OrientationProperty = Create(nameof(Orientation), typeof(StackOrientation), StackOrientation.Horizontal);
        public static readonly BindableProperty TitleSpaceProperty = Create(nameof(TitleSpace), typeof(double), 0d);
        public static readonly BindableProperty ProgressAnimationDurationProperty = BindableProperty.Create(nameof(ProgressAnimationDuration), typeof(double), typeof(SfStepProgressBar), 0d);
        public static readonly BindableProperty StepViewTappedCommandProperty = BindableProperty.Create(nameof(StepViewTappedCommand), typeof(ICommand), typeof(SfStepProgressBar));
        public static readonly BindableProperty CompletedStepStyleProperty = Create(nameof(CompletedStepStyle), typeof(StepStyle<CompletedStepState>), null);
        public static readonly BindableProperty InProgressStepStyleProperty = Create(nameof(InProgressStepStyle), typeof(StepStyle<InProgressStepState>), null);

        /// <summary>
        /// Steps that are not started always take this default style, because the stub has no
        /// NotStartedStepStyle, which the library offers for them. A completed or in-progress step
        /// whose own style is null also falls back to this one style.
        /// </summary>
        private static readonly StepStyle NotStartedStyle = new StepStyle();

        public TitleAlignment TitleAlignment { get => (TitleAlignment)GetValue(TitleAlignmentProperty); set => SetValue(TitleAlignmentProperty, value); }
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double TitleSpace { get => (double)GetValue(TitleSpaceProperty); set => SetValue(TitleSpaceProperty, value); }
        /// <summary>Kept as set: the stand-in fills the progress line at once.</summary>
        public double ProgressAnimationDuration { get => (double)GetValue(ProgressAnimationDurationProperty); set => SetValue(ProgressAnimationDurationProperty, value); }
        public ICommand StepViewTappedCommand { get => (ICommand)GetValue(StepViewTappedCommandProperty); set => SetValue(StepViewTappedCommandProperty, value); }
        public StepStyle<CompletedStepState> CompletedStepStyle { get => (StepStyle<CompletedStepState>)GetValue(CompletedStepStyleProperty); set => SetValue(CompletedStepStyleProperty, value); }
        public StepStyle<InProgressStepState> InProgressStepStyle { get => (StepStyle<InProgressStepState>)GetValue(InProgressStepStyleProperty); set => SetValue(InProgressStepStyleProperty, value); }

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfStepProgressBar), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (newValue is StepStyle style)
                        style.Owner = (SfStepProgressBar)bindable;
                    ((SfStepProgressBar)bindable).RefreshSteps();
                });

        internal StepStyle StyleFor(StepStatus status) => status switch
        {
            StepStatus.Completed => CompletedStepStyle ?? NotStartedStyle,
            StepStatus.InProgress => InProgressStepStyle ?? NotStartedStyle,
            _ => NotStartedStyle
        };

        internal void RefreshSteps()
        {
            foreach (StepView step in Children.OfType<StepView>())
                step.Refresh();
        }

        internal void OnStepTapped(StepView step)
        {
            var args = new StepTappedEventArgs(Children.IndexOf(step));
            if (StepViewTappedCommand?.CanExecute(args) == true)
                StepViewTappedCommand.Execute(args);
        }

        protected override void OnAdded(View view)
        {
            base.OnAdded(view);
            RefreshSteps();
        }

        protected override void OnRemoved(View view)
        {
            base.OnRemoved(view);
            RefreshSteps();
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            int count = Math.Max(1, Children.Count);
            bool horizontal = Orientation == StackOrientation.Horizontal;
            double width = 0, height = 0;
            foreach (View child in Children)
            {
                SizeRequest size = horizontal
                    ? child.Measure(widthConstraint / count, heightConstraint, MeasureFlags.IncludeMargins)
                    : child.Measure(widthConstraint, heightConstraint / count, MeasureFlags.IncludeMargins);
                width = horizontal ? width + size.Request.Width : Math.Max(width, size.Request.Width);
                height = horizontal ? Math.Max(height, size.Request.Height) : height + size.Request.Height;
            }
            return new SizeRequest(new Size(width, height));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            int count = Children.Count;
            bool horizontal = Orientation == StackOrientation.Horizontal;
            for (int i = 0; i < count; i++)
            {
                Rectangle bounds = horizontal
                    ? new Rectangle(x + i * width / count, y, width / count, height)
                    : new Rectangle(x, y + i * height / count, width, height / count);
                LayoutChildIntoBoundingRegion(Children[i], bounds);
            }
        }
    }

    public class StepView : ContentView
    {
        public static readonly BindableProperty ProgressValueProperty = Create(nameof(ProgressValue), typeof(double), 0d);
        public static readonly BindableProperty StatusProperty = Create(nameof(Status), typeof(StepStatus), StepStatus.NotStarted);
        public static readonly BindableProperty PrimaryFormattedTextProperty = Create(nameof(PrimaryFormattedText), typeof(FormattedString), null);

        private readonly BoxView _track = new BoxView { HeightRequest = 2, Color = Color.LightGray, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start };
        private readonly BoxView _progress = new BoxView { HeightRequest = 2, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start };
        private readonly Label _markerContent = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
        private readonly Frame _marker = new Frame { HasShadow = false, Padding = 0, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        private readonly Label _title = new Label { HorizontalTextAlignment = TextAlignment.Center };
        private readonly Grid _markerRow;
        private readonly StackLayout _layout = new StackLayout { Spacing = 0 };

        public StepView()
        {
            _marker.Content = _markerContent;
            _markerRow = new Grid { Children = { _track, _progress, _marker } };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => (Parent as SfStepProgressBar)?.OnStepTapped(this);
            GestureRecognizers.Add(tap);
            SizeChanged += (sender, e) => Refresh();
            Content = _layout;
            Refresh();
        }

        public double ProgressValue { get => (double)GetValue(ProgressValueProperty); set => SetValue(ProgressValueProperty, value); }
        public StepStatus Status { get => (StepStatus)GetValue(StatusProperty); set => SetValue(StatusProperty, value); }
        public FormattedString PrimaryFormattedText { get => (FormattedString)GetValue(PrimaryFormattedTextProperty); set => SetValue(PrimaryFormattedTextProperty, value); }

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(StepView), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((StepView)bindable).Refresh());

        protected override void OnParentSet()
        {
            base.OnParentSet();
            Refresh();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Refresh();
        }

        internal void Refresh()
        {
            var bar = Parent as SfStepProgressBar;
            StepStyle style = bar?.StyleFor(Status) ?? new StepStyle();
            _marker.WidthRequest = _marker.HeightRequest = style.MarkerSize;
            _marker.CornerRadius = (float)(style.MarkerSize / 2);
            _marker.BackgroundColor = style.MarkerFillColor;
            // Here the stroke width only decides whether a border shows. Any width above zero
            // draws the Frame's own border, whereas the library draws the stroke at
            // MarkerStrokeWidth.
            _marker.BorderColor = style.MarkerStrokeWidth > 0 ? style.MarkerStrokeColor : Color.Transparent;
            _markerContent.FontSize = style.MarkerContentSize;
            _markerContent.TextColor = style.MarkerContentFillColor;
            _markerContent.Text = Status switch { StepStatus.Completed => "\u2713", StepStatus.InProgress => "\u25CF", _ => "" };

            // The line runs from this step's marker to the next step; the last step has none.
            bool hasLine = bar != null && bar.Children.IndexOf(this) < bar.Children.Count - 1 && Width > 0;
            _track.IsVisible = _progress.IsVisible = hasLine;
            if (hasLine)
            {
                double half = Width / 2;
                _track.Margin = _progress.Margin = new Thickness(half, 0, 0, 0);
                _track.WidthRequest = half;
                _progress.WidthRequest = half * Math.Max(0, Math.Min(100, ProgressValue)) / 100;
                _progress.Color = style.ProgressLineColor;
            }

            // The title's spans bind to the step's item, like the step itself.
            if (PrimaryFormattedText != null)
                SetInheritedBindingContext(PrimaryFormattedText, BindingContext);
            _title.FormattedText = PrimaryFormattedText;
            bool titleOnTop = bar?.TitleAlignment == TitleAlignment.Top;
            double titleSpace = bar?.TitleSpace ?? 0;
            _title.Margin = titleOnTop ? new Thickness(0, 0, 0, titleSpace) : new Thickness(0, titleSpace, 0, 0);
            View first = titleOnTop ? _title : _markerRow;
            if (_layout.Children.Count == 0 || _layout.Children[0] != first)
            {
                _layout.Children.Clear();
                _layout.Children.Add(first);
                _layout.Children.Add(titleOnTop ? _markerRow : _title);
            }
        }
    }
}
