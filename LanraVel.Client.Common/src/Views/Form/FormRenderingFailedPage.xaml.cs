/*
 * Page that reports a failed form render by putting the error message and optional inner exception
 * text into two labels.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FormRenderingFailedPage : SelvedexBasePage
	{
		public FormRenderingFailedPage(string errorMessage, string innerException = null)
		{
			// Creates the XAML-named labels, so it must run before either label's text is set.
			InitializeComponent();
			ErrorMessage.Text = errorMessage;
			InnerMessage.Text = innerException;
		}
	}
}
