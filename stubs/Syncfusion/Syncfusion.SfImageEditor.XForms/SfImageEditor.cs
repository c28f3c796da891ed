// Stands in for Syncfusion's SfImageEditor: a Xamarin.Forms view that loads the image of its Source
// (file or stream), shows it (pinch to zoom when EnableZooming, pan with one or two fingers), and
// edits it from its toolbar: "rotate" turns it a quarter clockwise, "reset" drops the edits, "save"
// saves. Save hands the image to ImageSaving as a stream; unless a handler cancels, the editor writes
// it to the pictures folder and reports the file through ImageSaved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SkiaSharp;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SfImageEditor)bindable).Load((ImageSource)newValue));
        public static readonly BindableProperty PanningModeProperty = BindableProperty.Create(nameof(PanningMode), typeof(PanningMode), typeof(SfImageEditor), PanningMode.TwoFinger,
            propertyChanged: (bindable, oldValue, newValue) => ((SfImageEditor)bindable)._pan.TouchPoints = (PanningMode)newValue == PanningMode.SingleFinger ? 1 : 2);
        public static readonly BindableProperty EnableZoomingProperty = BindableProperty.Create(nameof(EnableZooming), typeof(bool), typeof(SfImageEditor), true);

        private readonly Image _image = new Image { Aspect = Aspect.AspectFit };
        private readonly PanGestureRecognizer _pan = new PanGestureRecognizer { TouchPoints = 2 };
        private readonly StackLayout _toolbar = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
        private readonly Dictionary<string, Button> _toolbarItems = new Dictionary<string, Button>(StringComparer.OrdinalIgnoreCase);
        private byte[] _original;
        private byte[] _current;
        private int _loadCount;

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public event EventHandler<ImageSavedEventArgs> ImageSaved;

        public SfImageEditor()
        {
            // Only these three tools exist in this stub. Syncfusion's toolbar also offers tools
            // such as text, shapes, path drawing, crop and effects, and its editor exposes methods
            // such as Rotate, Flip and AddText that code here cannot call.
            AddToolbarItem("rotate", "Rotate", Rotate);
            AddToolbarItem("reset", "Reset", Reset);
            AddToolbarItem("save", "Save", Save);
            ToolbarSettings.Changed += () => _toolbar.IsVisible = ToolbarSettings.IsVisible;

            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += (sender, e) =>
            {
                if (EnableZooming && e.Status == GestureStatus.Running)
                    _image.Scale = Math.Max(1, Math.Min(5, _image.Scale * e.Scale));
            };
            _pan.PanUpdated += (sender, e) =>
            {
                if (e.StatusType == GestureStatus.Running)
                {
                    _image.TranslationX += e.TotalX;
                    _image.TranslationY += e.TotalY;
                }
            };
            _image.GestureRecognizers.Add(pinch);
            _image.GestureRecognizers.Add(_pan);
            Content = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star }, new RowDefinition { Height = GridLength.Auto } },
                Children = { _image, _toolbar }
            };
            Grid.SetRow(_toolbar, 1);
        }

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public PanningMode PanningMode { get => (PanningMode)GetValue(PanningModeProperty); set => SetValue(PanningModeProperty, value); }
        public bool EnableZooming { get => (bool)GetValue(EnableZoomingProperty); set => SetValue(EnableZoomingProperty, value); }

        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();

        /// <summary>True once the loaded image has been edited and not saved or reset since.</summary>
        public bool IsImageEdited { get; private set; }

        /// <summary>
        /// Only a single item name is looked up here, and a name with no button is ignored.
        /// Syncfusion also accepts several names separated by commas, which this stub ignores as
        /// one unknown name.
        /// </summary>
        public void SetToolbarItemVisibility(string toolbarItem, bool visible)
        {
            if (_toolbarItems.TryGetValue(toolbarItem, out Button button))
                button.IsVisible = visible;
        }

        public void Reset()
        {
            Show(_original);
            IsImageEdited = false;
        }

        public void Save()
        {
            if (_current == null)
                return;
            var saving = new ImageSavingEventArgs(new MemoryStream(_current, false));
            ImageSaving?.Invoke(this, saving);
            IsImageEdited = false;
            if (saving.Cancel)
                return;

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (string.IsNullOrEmpty(folder))
                folder = Path.GetTempPath();
            Directory.CreateDirectory(folder);
            string location = Path.Combine(folder, $"ImageEditor_{DateTime.Now:yyyyMMdd_HHmmssfff}.{(IsPng(_current) ? "png" : "jpg")}");
            File.WriteAllBytes(location, _current);
            ImageSaved?.Invoke(this, new ImageSavedEventArgs(location));
        }

        private void AddToolbarItem(string name, string text, Action action)
        {
            var button = new Button { Text = text };
            button.Clicked += (sender, e) => action();
            _toolbarItems[name] = button;
            _toolbar.Children.Add(button);
        }

        /// <summary>The image is read into memory, so the editor holds no file open.</summary>
        private async void Load(ImageSource source)
        {
            int load = ++_loadCount;
            byte[] image = null;
            if (source is FileImageSource file && File.Exists(file.File))
            {
                image = File.ReadAllBytes(file.File);
            }
            else if (source is StreamImageSource streamSource && streamSource.Stream != null)
            {
                using Stream stream = await streamSource.Stream(CancellationToken.None);
                using var copy = new MemoryStream();
                await stream.CopyToAsync(copy);
                image = copy.ToArray();
            }
            // A newer Source set while a stream was read wins.
            if (load != _loadCount)
                return;
            _original = image;
            Reset();
        }

        private void Show(byte[] image)
        {
            _current = image;
            _image.Scale = 1;
            _image.TranslationX = _image.TranslationY = 0;
            _image.Source = image == null ? null : ImageSource.FromStream(() => new MemoryStream(image, false));
        }

        private void Rotate()
        {
            if (_current == null)
                return;
            using SKBitmap bitmap = SKBitmap.Decode(_current);
            if (bitmap == null)
                return;
            using var rotated = new SKBitmap(bitmap.Height, bitmap.Width);
            using (var canvas = new SKCanvas(rotated))
            {
                canvas.Translate(rotated.Width, 0);
                canvas.RotateDegrees(90);
                canvas.DrawBitmap(bitmap, 0, 0);
            }
            using SKData data = rotated.Encode(IsPng(_current) ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90);
            Show(data.ToArray());
            IsImageEdited = true;
        }

        private static bool IsPng(byte[] image) => image.Length > 4 && image[0] == 0x89 && image[1] == 'P' && image[2] == 'N' && image[3] == 'G';
    }
}
