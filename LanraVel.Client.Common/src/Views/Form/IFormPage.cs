using LanraVel.Client.Common.ViewModels.Form;

namespace LanraVel.Client.Common.Views.Form
{
    /// <summary>
    /// A page showing a record's form, found in the navigation stack by its record.
    /// </summary>
    public interface IFormPage
    {
        FormViewModel ViewModel { get; }
    }
}
