/*
 * Lays out a round icon button whose look comes from bindable properties: a symbol string, its
 * color and size, the circle's background color and size, whether that background shows, and a
 * command. Setting Type calls SetButtonType, which writes preset values into Symbol and sometimes
 * CircleBackgroundColor through their ordinary setters. Because those setters go through SetValue,
 * bindings and PropertyChanged see the preset values just as if a caller had set them. Values set
 * after Type overwrite the preset, and values set before it may be overwritten.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircleButton : ContentView
    {
        /// <summary>
        /// Every bindable property here uses TwoWay mode, so values written by the control itself,
        /// such as the presets from SetButtonType, flow back to a bound source.
        /// </summary>
        public static readonly BindableProperty SymbolProperty = BindableProperty.Create("Symbol", typeof(string), typeof(CircleButton), defaultValue: "\uf128", defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(CircleButton), defaultValue: Color.FromHex("#F9F9F7"), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty CircleBackgroundColorProperty = BindableProperty.Create("CircleBackgroundColor", typeof(Color), typeof(CircleButton), defaultValue: Color.FromHex("#FF4587BA"), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty CircleSizeProperty = BindableProperty.Create("CircleSize", typeof(int), typeof(CircleButton), defaultValue: 38, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty SymbolSizeProperty = BindableProperty.Create("SymbolSize", typeof(int), typeof(CircleButton), defaultValue: 21, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty IsCircleBackgroundVisibleProperty = BindableProperty.Create("IsCircleBackgroundVisible", typeof(bool), typeof(CircleButton), defaultValue: true, defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// The property type is the concrete Command class, so a value assigned here must be a
        /// Command or a subclass of it, not just any ICommand.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(Command), typeof(CircleButton), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Starts as Add, the enum's zero member, but SetButtonType runs only from the Type setter.
        /// A new button therefore shows the Symbol default, not the Add preset.
        /// </summary>
        private ButtonType _type;

        public string Symbol
        {
            get { return (string)GetValue(SymbolProperty); }
            set { SetValue(SymbolProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public Color CircleBackgroundColor
        {
            get { return (Color)GetValue(CircleBackgroundColorProperty); }
            set { SetValue(CircleBackgroundColorProperty, value); }
        }

        public int CircleSize
        {
            get { return (int)GetValue(CircleSizeProperty); }
            set { SetValue(CircleSizeProperty, value); }
        }

        public int SymbolSize
        {
            get { return (int)GetValue(SymbolSizeProperty); }
            set { SetValue(SymbolSizeProperty, value); }
        }

        public bool IsCircleBackgroundVisible
        {
            get { return (bool)GetValue(IsCircleBackgroundVisibleProperty); }
            set { SetValue(IsCircleBackgroundVisibleProperty, value); }
        }

        public Command Command
        {
            get { return (Command)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// A plain field-backed property, not a BindableProperty. It raises PropertyChanged itself
        /// after applying the preset.
        /// </summary>
        public ButtonType Type
        {
            get => _type;
            set
            {
                _type = value;
                // Runs before the change notification, so listeners of Type already see the new
                // Symbol and background. If SetButtonType throws, _type keeps the new value but no
                // notification is raised.
                SetButtonType();
                OnPropertyChanged(nameof(Type));
            }
        }

        public CircleButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Six cases set only Symbol and leave CircleBackgroundColor as it was. For example, Type =
        /// Delete and then Type = Edit gives the Edit symbol on Delete's background, not on the
        /// default background.
        /// </summary>
        private void SetButtonType()
        {
            switch (Type)
            {
                case ButtonType.Add:
                    Symbol = "\uF067";
                    break;
                case ButtonType.Unlink:
                    Symbol = "\uf127";
                    CircleBackgroundColor = Color.FromHex("#D50000");
                    break;
                case ButtonType.Delete:
                    Symbol = "\uf2ed";
                    CircleBackgroundColor = Color.FromHex("#D50000");
                    break;
                case ButtonType.Edit:
                    Symbol = "\uf040";
                    break;
                case ButtonType.More:
                    Symbol = "\uf141";
                    break;
                case ButtonType.History:
                    Symbol = "\uF1DA";
                    CircleBackgroundColor = Color.FromHex("#54B9ED");
                    break;
                case ButtonType.Synchro:
                    Symbol = "\uF021";
                    CircleBackgroundColor = Color.FromHex("#22c064");
                    break;
                case ButtonType.Send:
                    Symbol = "\uF0E0";
                    CircleBackgroundColor = Color.FromHex("#22c064");
                    break;
                case ButtonType.NavigateTo:
                    Symbol = "\uf1b9";
                    break;
                case ButtonType.DisplayOnMap:
                    Symbol = "\uf279";
                    break;
                case ButtonType.Camera:
                    Symbol = "\uf030";
                    break;
                case ButtonType.Microphone:
                    Symbol = "\uf130";
                    break;
                // Reached only by a ButtonType value cast from a number outside the declared
                // members, since each named member has its own case.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Nested in CircleButton, so callers write CircleButton.ButtonType. Adding a member
        /// without a matching case in SetButtonType makes the Type setter throw for it.
        /// </summary>
        public enum ButtonType
        {
            Add,
            Delete,
            Edit,
            More,
            Unlink,
            History,
            Synchro,
            Send,
            NavigateTo,
            DisplayOnMap,
            Camera,
            Microphone,
        }
    }
}
