/*
 * Empty view model backing the legal information page.
 */
namespace LanraVel.Client.Common.ViewModels.About
{
    public class LegalInfoViewModel : BaseViewModel
    {
        public LegalInfoViewModel()
        {
        }
    }
}
