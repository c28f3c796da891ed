// Stands in for Syncfusion's SfPopupLayout and PopupView: Show opens the popup view (a header with
// its title and a close mark, the content made from its ContentTemplate, and an accept button when
// ShowFooter is set); closing it by the accept button, the close mark or IsOpen = false raises
// Closed. A popup layout that sits in a page shows the popup in its own place; one that belongs to
// no page (or is shown full screen) shows it on a modal page of its own.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AnimationMode
    {
        None,
        SlideOnBottom
    }

    public class PopupView : ContentView
    {
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView));
        public static readonly BindableProperty HeaderTitleProperty = BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(PopupView));
        public static readonly BindableProperty AcceptButtonTextProperty = BindableProperty.Create(nameof(AcceptButtonText), typeof(string), typeof(PopupView), "OK");
        public static readonly BindableProperty ShowFooterProperty = BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(PopupView), true);
        public static readonly BindableProperty AnimationModeProperty = BindableProperty.Create(nameof(AnimationMode), typeof(AnimationMode), typeof(PopupView), AnimationMode.None);

        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public string HeaderTitle { get => (string)GetValue(HeaderTitleProperty); set => SetValue(HeaderTitleProperty, value); }
        public string AcceptButtonText { get => (string)GetValue(AcceptButtonTextProperty); set => SetValue(AcceptButtonTextProperty, value); }
        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
        /// <summary>Kept as set: the stand-in opens the popup without animation.</summary>
        public AnimationMode AnimationMode { get => (AnimationMode)GetValue(AnimationModeProperty); set => SetValue(AnimationModeProperty, value); }

        /// <summary>Builds a fresh header, content and footer; each opening starts from the template again.</summary>
        internal void Build(object bindingContext, Action close)
        {
            var closeMark = new Label { Text = "\u2715", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
            closeMark.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(close) });
            var layout = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new Grid
                    {
                        Padding = new Thickness(10),
                        Children = { new Label { Text = HeaderTitle, FontAttributes = FontAttributes.Bold }, closeMark }
                    }
                }
            };
            if (ContentTemplate?.CreateContent() is View body)
            {
                body.VerticalOptions = LayoutOptions.FillAndExpand;
                layout.Children.Add(body);
            }
            if (ShowFooter)
                layout.Children.Add(new Button { Text = AcceptButtonText, HorizontalOptions = LayoutOptions.End, Command = new Command(close) });
            BindingContext = bindingContext;
            Content = layout;
        }
    }

    public class SfPopupLayout : ContentView
    {
        public static readonly BindableProperty PopupViewProperty = BindableProperty.Create(nameof(PopupView), typeof(PopupView), typeof(SfPopupLayout));
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((SfPopupLayout)bindable).OnIsOpenChanged((bool)newValue));

        private bool _isFullScreen;
        private ContentPage _modalPage;
        private double _heightRequest;

        public event EventHandler Closed;

        public PopupView PopupView { get => (PopupView)GetValue(PopupViewProperty); set => SetValue(PopupViewProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public void Show() => Show(false);

        public void Show(bool isFullScreen)
        {
            _isFullScreen = isFullScreen;
            IsOpen = true;
        }

        private void OnIsOpenChanged(bool isOpen)
        {
            PopupView view = PopupView;
            if (view == null)
                return;
            if (isOpen)
                Open(view);
            else
                Close(view);
        }

        private void Open(PopupView view)
        {
            view.Build(BindingContext, () => IsOpen = false);
            _heightRequest = view.HeightRequest;
            if (_isFullScreen)
                view.HeightRequest = -1;
            if (Parent != null && !_isFullScreen)
            {
                Content = view;
                return;
            }
            _modalPage = new ContentPage { Content = view };
            // Leaving the modal page by the back button closes the popup as well.
            _modalPage.Disappearing += (sender, e) => IsOpen = false;
            Application.Current?.MainPage?.Navigation.PushModalAsync(_modalPage);
        }

        private async void Close(PopupView view)
        {
            view.HeightRequest = _heightRequest;
            if (Content == view)
                Content = null;
            ContentPage modalPage = _modalPage;
            _modalPage = null;
            if (modalPage != null)
            {
                modalPage.Content = null;
                INavigation navigation = Application.Current?.MainPage?.Navigation;
                if (navigation != null && navigation.ModalStack.Count > 0 && navigation.ModalStack[navigation.ModalStack.Count - 1] == modalPage)
                    await navigation.PopModalAsync();
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
