/*
 * Shows a list of selectable objects bound to a view model taken from the shared locator,
 * optionally seeded with a selection context. Each time the page appears it awaits the view
 * model's initialization, then binds the list and label to its results. Taps are forwarded to the
 * view model's select command.
 */
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.List;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.List
{
    [XamlCompilation ( XamlCompilationOptions.Compile )]
    public partial class ParentSelectionPage
        : ContentPage
    {
        /// <summary>
        /// Read from the locator on every access rather than cached on the page.
        /// </summary>
        public ParentSelectionViewModel ViewModel => CrossViewModelLocator.Instance.ParentSelectionViewModel;

        public ParentSelectionPage ( )
        {
            InitializeComponent ( );
            BindingContext = ViewModel;
        }

        public ParentSelectionPage ( ParentSelectionContext selectionContext )
        {
            InitializeComponent ( );
            BindingContext = ViewModel;
            // Set before the page appears, so Initialize in OnAppearing runs with this context.
            ViewModel.SelectionContext = selectionContext;
        }

        protected override async void OnAppearing ( )
        {
            base.OnAppearing ( );
            await ViewModel.Initialize ( );
            // Assigned only after Initialize completes, so the list shows the initialized filtered
            // data.
            Lst.ItemsSource = ViewModel.FilteredObjectList;
            CreateNewObjectLbl.Text
                    = string.Format ( LanraVel.Client.Common.Resources.ResStrings.CreateNewObjectOfType_Msg,
                                      ViewModel.FormDefinitionName );
        }

        void OnItemSelected ( object sender, ItemTappedEventArgs e )
        {
            if ( !( e.Item is SelvedexObjectSummary objSummary ) )
            {
                return;
            }

            if ( ViewModel.SelectObjectCmd.CanExecute ( objSummary ) )
            {
                ViewModel.SelectObjectCmd.Execute ( objSummary );
            }

            // Clears the highlight so the row does not stay selected after a tap.
            Lst.SelectedItem = null;
        }
    }
}
