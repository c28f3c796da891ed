// Stand-in for SignaturePad.Forms.SignaturePadView: a pad with a background image, a caption and prompt,
// and a clear button; it holds the strokes drawn on it (points in the view's units) and gives them as an
// image of the view's size, drawn with SkiaSharp in StrokeColor and StrokeWidth.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty PromptTextProperty = BindableProperty.Create(nameof(PromptText), typeof(string), typeof(SignaturePadView), "X",
            propertyChanged: (bindable, oldValue, newValue) => ((SignaturePadView)bindable)._prompt.Text = (string)newValue);

        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), "Sign here",
            propertyChanged: (bindable, oldValue, newValue) => ((SignaturePadView)bindable)._caption.Text = (string)newValue);

        public static readonly BindableProperty ClearTextProperty = BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), "Clear",
            propertyChanged: (bindable, oldValue, newValue) => ((SignaturePadView)bindable)._clear.Text = (string)newValue);

        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        readonly Label _prompt = new Label { Text = "X", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, Margin = new Thickness(12, 0, 0, 32) };
        readonly Label _caption = new Label { Text = "Sign here", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Margin = new Thickness(0, 0, 0, 8) };
        readonly Label _clear = new Label { Text = "Clear", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = 12 };
        List<List<Point>> _strokes = new List<List<Point>>();

        public SignaturePadView()
        {
            _clear.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Clear) });
            Content = new Grid { Children = { BackgroundImageView, _prompt, _caption, _clear } };
        }

        public Image BackgroundImageView { get; } = new Image();

        public string PromptText
        {
            get => (string)GetValue(PromptTextProperty);
            set => SetValue(PromptTextProperty, value);
        }

        public string CaptionText
        {
            get => (string)GetValue(CaptionTextProperty);
            set => SetValue(CaptionTextProperty, value);
        }

        public string ClearText
        {
            get => (string)GetValue(ClearTextProperty);
            set => SetValue(ClearTextProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        /// <summary>The strokes drawn on the pad, each a line through its points.</summary>
        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get => _strokes;
            set
            {
                _strokes = value?.Select(stroke => stroke.ToList()).Where(stroke => stroke.Count > 0).ToList() ?? new List<List<Point>>();
                OnPropertyChanged(nameof(Strokes));
            }
        }

        public bool IsBlank => _strokes.Count == 0;

        public void Clear() => Strokes = null;

        /// <summary>
        /// The strokes on a transparent (PNG) or white (JPEG) image of the view's size (or, before the view
        /// is laid out, of the strokes' extent).
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat imageFormat)
        {
            var points = _strokes.SelectMany(stroke => stroke).ToList();
            // Once the view is laid out, the image takes the view's full size with the strokes
            // uncropped, unlike SignaturePad.Forms, whose GetImageStreamAsync crops to the
            // strokes' bounds by default. Before layout, this stub sizes the image from the
            // largest X and Y plus StrokeWidth: points reaching (150, 40) with a width of 2 give a
            // 152 by 42 image.
            var width = (int)Math.Ceiling(Width > 0 ? Width : points.Select(p => p.X).DefaultIfEmpty(0).Max() + StrokeWidth);
            var height = (int)Math.Ceiling(Height > 0 ? Height : points.Select(p => p.Y).DefaultIfEmpty(0).Max() + StrokeWidth);

            using var surface = SKSurface.Create(new SKImageInfo(Math.Max(width, 1), Math.Max(height, 1)));
            surface.Canvas.Clear(imageFormat == SignatureImageFormat.Png ? SKColors.Transparent : SKColors.White);
            var color = StrokeColor == Color.Default ? Color.Black : StrokeColor;
            using var paint = new SKPaint
            {
                Color = new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255)),
                StrokeWidth = StrokeWidth,
                IsStroke = true,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            };
            foreach (var stroke in _strokes)
            {
                using var path = new SKPath();
                path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                foreach (var point in stroke)
                    path.LineTo((float)point.X, (float)point.Y);
                surface.Canvas.DrawPath(path, paint);
            }

            using var image = surface.Snapshot();
            using var data = image.Encode(imageFormat == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100);
            return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
        }
    }
}
