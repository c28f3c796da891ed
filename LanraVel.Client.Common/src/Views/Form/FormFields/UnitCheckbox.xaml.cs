/*
 * Form field made of a labeled switch that can host nested child controls. The constructor uses
 * the field model as both Source and BindingContext, applies an optional height and sets the label
 * in the view model's language. AddControls puts one child beside the switch and several in a
 * grid, binding each child's IsEnabled to the switch. Toggling reports this field to the shared
 * FormFieldsCoordinator.
 */
using System.Collections.Generic;
using LanraVel.Client.Common.Tools.Extensions;
using LanraVel.Client.Common.Views.Form.Coordinator;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;

using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using VisualElement = Xamarin.Forms.VisualElement;


namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitCheckbox
    {

        public override Grid GridContainer => GridLayout;

        public UnitCheckbox(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            InitializeComponent();

            Source = field;
            BindingContext = Source;

            // With no field model, the height, view model binding and label steps are skipped.
            if (Source == null)
            {
                return;
            }

            // When the "height" extra parameter has no value, the layout keeps its own height.
            var height = ExtraParameterHelper.GetParameterIntValue(Source.FormFieldDefinition.ExtraParameter,
                "height");

            if (height.HasValue)
            {
                Root.HeightRequest = height.Value;
            }

            BindToViewModel();
            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
        }

        public override void AddControls(List<IFormFieldControl> children)
        {
            // An empty list leaves the label weight and both child layouts unchanged.
            if (children.Count == 0)
            {
                return;
            }

            Lbl.FontAttributes = FontAttributes.Bold;
            // With two children, the grid shows and the switch's stack is pinned to the top. With
            // one child, the grid stays hidden and the horizontal layout shows instead.
            GrdVerticalChildren.IsVisible = children.Count > 1;

            if (GrdVerticalChildren.IsVisible)
            {
                StackCheckbox.VerticalOptions = LayoutOptions.Start;
            }

            ChildrenHorizontalLayout.IsVisible = children.Count == 1;

            if (children.Count == 1)
            {
                var child = (View) children[0];
                BindIsEnabledProperty(child);
                ChildrenHorizontalLayout.Children.Add(child);
                return;
            }

            // Rows and columns are created from the list before the children are added.
            GridLayout.CreateRowAndColumnDefinitions(children);


            foreach (View child in children)
            {
                BindIsEnabledProperty(child);
                GridLayout.Children.Add(child);
            }
        }

        public void BindIsEnabledProperty(View controlToBind)
        {
            // The switch itself is the binding source, so a child's IsEnabled follows IsToggled
            // whatever the child's own binding context is.
            controlToBind.SetBinding(VisualElement.IsEnabledProperty, new Binding()
            {
                Source = Swtch,
                Path = nameof(Switch.IsToggled)
            });
        }

        private void SwtchOnToggled(object sender, ToggledEventArgs e)
        {
            SingletonBase<FormFieldsCoordinator>.Instance.HasCheckBoxChanged(this);
        }


        public override void OnAppearing()
        {
            base.OnAppearing();
            // Only grid children that implement IFormFieldControl are notified.
            foreach (var child in GridLayout.Children)
            {
                if (child is IFormFieldControl ctrl)
                {
                    ctrl.OnAppearing();
                }
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            foreach (var child in GridLayout.Children)
            {
                if (child is IFormFieldControl ctrl)
                {
                    ctrl.OnDisappearing();
                }
            }
        }
    }
}
