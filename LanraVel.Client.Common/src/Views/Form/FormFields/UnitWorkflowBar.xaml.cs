/*
 * Shows a workflow field as a label and a progress bar bound to a WorkflowBarViewModel, reloading
 * its items whenever the form source's workflow status history changes. The constructor subscribes
 * to that collection and Dispose detaches from whichever collection is current then.
 */
using System.Collections.Specialized;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitWorkflowBar
    {
        WorkflowBarViewModel _workflowBarViewModel;

        public UnitWorkflowBar(FormViewModel formViewModel, SelvedexObjectFieldModel field) : base(formViewModel)
        {
            InitializeComponent();
            Source = field;
            // With no field or form source, nothing is subscribed and _workflowBarViewModel stays
            // null, so the handler can never run against it.
            if (Source == null || ViewModel.Source == null)
                return;

            Lbl.Text = Source.FormFieldDefinition.GetName(ViewModel.CodeLanguage);
            // Hides the label when the definition has no name for the current language.
            Lbl.IsVisible = string.IsNullOrEmpty(Lbl.Text) == false;

            _workflowBarViewModel = new WorkflowBarViewModel(formViewModel, field);
            ProgressBar.BindingContext = _workflowBarViewModel;

            ViewModel.Source.WorkflowStatusHistory.CollectionChanged += WorkflowHistory_CollectionChanged;
        }

        void WorkflowHistory_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs LoadItems on the main thread whichever thread changed the history.
            Device.BeginInvokeOnMainThread(_workflowBarViewModel.LoadItems);
        }

        public override void Dispose()
        {
            if (ViewModel?.Source?.WorkflowStatusHistory != null)
                ViewModel.Source.WorkflowStatusHistory.CollectionChanged -= WorkflowHistory_CollectionChanged;
            
            BindingContext = null;
            base.Dispose();
        }
    }
}
