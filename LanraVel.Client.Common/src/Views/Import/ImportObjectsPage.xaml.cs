/*
 * Xamarin.Forms page that takes its view model from the locator, binds to it, reloads it whenever
 * the page appears, and sends the contact button to the contact page.
 */
using System;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.UserProfil;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Import;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ImportObjectsPage : SelvedexBasePage
{
    public ImportObjectsViewModel ViewModel
    {
        get;
        private set;
    }

    public ImportObjectsPage()
    {
        InitializeComponent();
        ViewModel = CrossViewModelLocator.Instance.ImportObjectsViewModel;
        // Set after ViewModel is assigned, so the XAML bindings resolve against the located
        // instance.
        BindingContext = ViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not only the first, so returning to this page reloads its
        // data.
        await ViewModel.LoadViewModel();
    }

    private async void ContactUsClicked(object sender, EventArgs e)
    {
        await NavigationManager.GoToAsync("//" + NavigationPages.ContactPage, true);
    }
}
