// Stands in for Syncfusion's Android popup renderer (Syncfusion.XForms.Android.PopupLayout): Init is the
// call that keeps the renderer in the app; the stand-in popup needs no native renderer.
namespace Syncfusion.XForms.Android.PopupLayout
{
    public static class SfPopupLayoutRenderer
    {
        public static void Init()
        {
        }
    }
}
