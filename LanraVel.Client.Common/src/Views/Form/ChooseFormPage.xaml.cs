/*
 * Lets the user pick a form and mandant for a new object, then starts creating that object. A tap
 * completes the view model's current ObjectCreationContext with the chosen form and mandant id. If
 * the chosen sub-form link asks for map placement, a modal map WKT editor opens and creation
 * resumes in OnCreateAndPushSubForm. Otherwise the form page is built and opened directly.
 */
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Models.Map.WktEdition;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Map;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseFormPage : SelvedexBasePage
    {
        /// <summary>
        /// Fetched from the locator on each access, while the constructor binds the instance it
        /// returns at construction time.
        /// </summary>
        public CreateFormListViewModel ViewModel => CrossViewModelLocator.Instance.CreateFormListViewModel;

        public ChooseFormPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            
            // to avoid the item highlighting when selected (we don't care about this for this page)
            ChooseFormPageLst.On<Xamarin.Forms.PlatformConfiguration.Windows>().Element.SelectionMode = ListViewSelectionMode.None;
        }

        private async void FormItemSelected(object sender, ItemTappedEventArgs e)
        {
            await TaskHelper.ReentryBlocker("createObject",
            async () =>
            {
                // Taps on anything other than a MandantFormChoice are ignored.
                if (!(e.Item is MandantFormChoice item))
                    return;

                ObjectCreationContext objectCreationContext = ViewModel.CurrentObjectCreationContext;
                // Without a creation context in progress the tap does nothing.
                if (objectCreationContext == null)
                    return;

                //Complete the context with the form and mandant
                objectCreationContext.CompleteNewObjectCreationContext(item.Form, item.Mandant.Id);

                if (objectCreationContext.ChoosenSubFormLinkModel != null && objectCreationContext.ChoosenSubFormLinkModel.MapPlacement) //if informer had enabled waiting map creation
                {
                    // The editor opens on the main map's current extent, and the creation context
                    // travels with it so the callback can finish creating the object.
                    WktEditionInput input = new WktEditionInput
                    {
                        DefaultMapExtent = CrossViewModelLocator.Instance.MapViewModel.MapExtent,
                        CanSaveOnCancelPopup = false,
                        ChangeTrackerPopupTtl = ResStrings.WktEditorCancel_Creation_Ttl,
                        ObjectCreationContext = objectCreationContext,
                        Callback = OnCreateAndPushSubForm
                    };

                    //Push on navigation
                    await Navigation.PushModalAsync(new MapWktEditorPage(input));
                }
                else
                {
                    Page formPage = await Views.Form.Factory.FormFactory.Instance.CreateFormPage(objectCreationContext);
                    await NavigationManager.NavigateToFormPage(formPage);

                    // The chooser is removed from the navigation stack after the form opens, so
                    // going back does not return to it.
                    Navigation.RemovePage(this);
                }


            });
        }

        /// <summary>
        /// Passes the editor's output together with this page to the navigation manager.
        /// </summary>
        private async Task OnCreateAndPushSubForm(WktEditionOutput output)
        {
            await NavigationManager.CreateAndPushFormPage(output, this);
        }
    }
}
