// Stands in for Syncfusion's SfBorder: a border with a colour and rounded corners around its content
// (a Xamarin.Forms Frame without shadow or default padding; the frame draws a one-unit line, so
// BorderThickness and BorderWidth are kept as set).
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    public class SfBorder : Frame
    {
        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(SfBorder), 1d);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfBorder), 1d);

        public SfBorder()
        {
            HasShadow = false;
            Padding = 0;
        }

        public double BorderThickness
        {
            get => (double)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
    }
}
