// Stands in for Syncfusion's SfTextInputLayout: a Xamarin.Forms view that wraps one input view
// (Entry, Editor, Picker, ...) in a container, floats its hint above it, underlines it and shows
// the error state in red.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    /// <summary>
    /// Syncfusion's ContainerType also has Outlined; this stub has only Filled and None.
    /// </summary>
    public enum ContainerType
    {
        Filled,
        None
    }

    public class LabelStyle
    {
        public double FontSize { get; set; } = -1;
    }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty InputViewProperty = Create(nameof(InputView), typeof(View), null);
        public static readonly BindableProperty HintProperty = Create(nameof(Hint), typeof(string), null);
        public static readonly BindableProperty IsHintAlwaysFloatedProperty = Create(nameof(IsHintAlwaysFloated), typeof(bool), false);
        public static readonly BindableProperty HasErrorProperty = Create(nameof(HasError), typeof(bool), false);
        public static readonly BindableProperty HintLabelStyleProperty = Create(nameof(HintLabelStyle), typeof(LabelStyle), null);
        public static readonly BindableProperty UnfocusedColorProperty = Create(nameof(UnfocusedColor), typeof(Color), Color.Gray);
        public static readonly BindableProperty ContainerBackgroundColorProperty = Create(nameof(ContainerBackgroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty ContainerTypeProperty = Create(nameof(ContainerType), typeof(ContainerType), ContainerType.Filled);
        public static readonly BindableProperty ReserveSpaceForAssistiveLabelsProperty = Create(nameof(ReserveSpaceForAssistiveLabels), typeof(bool), true);
        public static readonly BindableProperty InputViewPaddingProperty = Create(nameof(InputViewPadding), typeof(Thickness), default(Thickness));

        private readonly Label _hint = new Label();
        private readonly ContentView _container = new ContentView();
        private readonly BoxView _underline = new BoxView { HeightRequest = 1 };
        private readonly BoxView _assistiveSpace = new BoxView { HeightRequest = 18, Color = Color.Transparent };
        private View _observedInput;

        public SfTextInputLayout()
        {
            Content = new StackLayout { Spacing = 0, Children = { _hint, _container, _underline, _assistiveSpace } };
            Refresh();
        }

        public View InputView { get => (View)GetValue(InputViewProperty); set => SetValue(InputViewProperty, value); }
        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public bool IsHintAlwaysFloated { get => (bool)GetValue(IsHintAlwaysFloatedProperty); set => SetValue(IsHintAlwaysFloatedProperty, value); }
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public LabelStyle HintLabelStyle { get => (LabelStyle)GetValue(HintLabelStyleProperty); set => SetValue(HintLabelStyleProperty, value); }
        public Color UnfocusedColor { get => (Color)GetValue(UnfocusedColorProperty); set => SetValue(UnfocusedColorProperty, value); }
        public Color ContainerBackgroundColor { get => (Color)GetValue(ContainerBackgroundColorProperty); set => SetValue(ContainerBackgroundColorProperty, value); }
        public ContainerType ContainerType { get => (ContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }
        public bool ReserveSpaceForAssistiveLabels { get => (bool)GetValue(ReserveSpaceForAssistiveLabelsProperty); set => SetValue(ReserveSpaceForAssistiveLabelsProperty, value); }
        public Thickness InputViewPadding { get => (Thickness)GetValue(InputViewPaddingProperty); set => SetValue(InputViewPaddingProperty, value); }

        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfTextInputLayout), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((SfTextInputLayout)bindable).Refresh());

        private void Refresh()
        {
            if (_observedInput != InputView)
            {
                if (_observedInput != null)
                {
                    _observedInput.Focused -= OnInputFocusChanged;
                    _observedInput.Unfocused -= OnInputFocusChanged;
                    _observedInput.PropertyChanged -= OnInputPropertyChanged;
                }
                _observedInput = InputView;
                if (_observedInput != null)
                {
                    _observedInput.Focused += OnInputFocusChanged;
                    _observedInput.Unfocused += OnInputFocusChanged;
                    _observedInput.PropertyChanged += OnInputPropertyChanged;
                }
                _container.Content = _observedInput;
            }

            bool focused = InputView?.IsFocused == true;
            Color lineColor = HasError ? Color.Red : focused ? Color.Accent : UnfocusedColor;
            _container.Padding = InputViewPadding;
            _container.BackgroundColor = ContainerType == ContainerType.Filled ? ContainerBackgroundColor : Color.Transparent;
            _underline.Color = lineColor;
            _underline.IsVisible = ContainerType == ContainerType.Filled;
            _hint.Text = Hint;
            _hint.TextColor = lineColor;
            _hint.FontSize = HintLabelStyle?.FontSize > 0 ? HintLabelStyle.FontSize : 12;
            // The hint floats above the input while it is focused or holds text; otherwise it is
            // shown only when asked to float always (the input keeps its own placeholder).
            _hint.IsVisible = !string.IsNullOrEmpty(Hint) && (IsHintAlwaysFloated || focused || HasText(InputView));
            _assistiveSpace.IsVisible = ReserveSpaceForAssistiveLabels;
        }

        private static bool HasText(View view) => view switch
        {
            Xamarin.Forms.InputView input => !string.IsNullOrEmpty(input.Text),
            Picker picker => picker.SelectedIndex >= 0,
            _ => view != null
        };

        private void OnInputFocusChanged(object sender, FocusEventArgs e) => Refresh();

        private void OnInputPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Xamarin.Forms.InputView.TextProperty.PropertyName || e.PropertyName == Picker.SelectedIndexProperty.PropertyName)
                Refresh();
        }
    }
}
