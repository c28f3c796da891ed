/*
 * Shows a form field's label and the name of the list item chosen in its values, and mirrors the
 * form's priority. The constructor makes the field both source and binding context, subscribes to
 * changes in its values, sets the label, binds, then refreshes once. Dispose removes that
 * subscription.
 */
using System.Collections.Generic;
using System.Linq;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitPriorityControl
    {
        /// <summary>
        /// One-way by default, with no change callback; each refresh sets it from the view model's
        /// priority.
        /// </summary>
        public static BindableProperty PriorityValueProperty = BindableProperty.Create(
    propertyName: "PriorityValue",
    returnType: typeof(LanraVel.Common.Model.Enums.Priority?),
    declaringType: typeof(UnitPriorityControl),
    defaultBindingMode: BindingMode.OneWay,
    propertyChanged: null);
        public LanraVel.Common.Model.Enums.Priority? PriorityValue
        {
            get => (LanraVel.Common.Model.Enums.Priority?)GetValue(PriorityValueProperty);
            set => SetValue(PriorityValueProperty, value);
        }

        public UnitPriorityControl(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            InitializeComponent();

            Source = field;
            BindingContext = Source;

            // With no field, no handler is attached and the labels are left unset.
            if (Source == null)
                return;

            Source.Values.CollectionChanged += RefreshSelectedItem;

            Lbl.Text = Source.FormFieldDefinition.GetName(ViewModel.CodeLanguage);
            // Hides the label when the definition yields a null or empty name.
            Lbl.IsVisible = !string.IsNullOrEmpty(Lbl.Text);

            base.BindToViewModel();
            // This first call makes the text match values that existed before any change event;
            // the handler ignores its arguments.
            this.RefreshSelectedItem(null,null);
        }

        public override void Dispose()
        {
            if (Source != null)
            {
                // Pairs with the subscription in the constructor, so the values collection stops
                // calling this control.
                Source.Values.CollectionChanged -= RefreshSelectedItem;
            }

            base.Dispose();
        }
        private void RefreshSelectedItem(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs s)
        {
            if (Source == null)
                return;

            var items = Source.FormFieldDefinition.List?.GetAllItemsSorted();

            // A missing list sets an error and leaves both the priority and the shown text as they
            // were.
            if (items == null)
            {
                Source.ErrorMessage = $"No list defined for this field";
                return;
            }

            PriorityValue = ViewModel.Source.Priority;
            
            if (Source.Values.Count > 0)
            {
                // Only the first value counts; an id with no matching item shows no text.
                var selected = items.FirstOrDefault(i => i.Id == Source.Values.First().ValueListItemId);
                PriorityLbl.Text = selected?.GetName(ViewModel.CodeLanguage);
            }
            else
            {
                PriorityLbl.Text = null;
            }
        }
    }
}
