/*
 * Shows a group of form fields inside a collapsible section whose header can be highlighted when
 * any child field holds a value. Either constructor fills the model's ValueBl, which the header
 * tap toggles as the expanded flag, from the field definition's extra parameters when it is still
 * null, and reads whether highlighting is enabled. AddControls lays the child controls out in a
 * grid that becomes the expander content. Appearing and disappearing are passed on to each child
 * in that grid, and the highlight is recomputed on appearing and on every header tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Client.Common.Tools;
using LanraVel.Client.Common.Tools.Extensions;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitExpanderControl : FormFieldsContainerBase
    {
        private Grid _gridContainer;
        public override Grid GridContainer => _gridContainer;
        /// <summary>
        /// Starts as true in both constructors, so only an explicit highlightTitleIfAnyValue extra
        /// parameter turns highlighting off.
        /// </summary>
        private bool _highlightTitleOnValues;

        public UnitExpanderControl(FormViewModel viewModel,
                                   SelvedexObjectFieldModel field) : base(viewModel)
        {
            _gridContainer = new Grid{Margin = new Thickness(5)};
            _highlightTitleOnValues = true;
            // A stored ValueBl takes priority, and the extra parameter only supplies a starting
            // state. A null result from IsExpanded leaves ValueBl null.
            if (field.ValueBl == null)
            {
                var expanded = ExtraParameterHelper.IsExpanded(field.FormFieldDefinition.ExtraParameter);
                if (expanded != null)
                    field.ValueBl = expanded;
            }

            InitializeComponent();
            Source = field;
            BindingContext = Source;
            ExpanderContent.IsEnabled = !Source.FormFieldDefinition.IsReadOnly;
            HasValueIcon.IsVisible = false;
            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
            var hightlights = ExtraParameterHelper.GetParameterBoolValue(Source.FormFieldDefinition.ExtraParameter, "highlightTitleIfAnyValue");
            if (hightlights != null) _highlightTitleOnValues = hightlights.Value;
        }



        public UnitExpanderControl(FormViewModel viewModel,
                                   DynamicFieldModel fieldModel) : base(viewModel)
        {
            _gridContainer = new Grid { Margin = new Thickness(5) };
            _highlightTitleOnValues = true;
            if (fieldModel.ValueBl == null)
            {
                var expanded = ExtraParameterHelper.IsExpanded(fieldModel.FieldDefinition.ExtraParameter);
                if (expanded != null)
                    fieldModel.ValueBl = expanded;
            }
            // Here the model becomes the BindingContext before InitializeComponent runs, and
            // Source is never assigned.
            BindingContext = fieldModel;

            InitializeComponent();
            ExpanderContent.IsEnabled = !fieldModel.FieldDefinition.IsReadOnly;
            HasValueIcon.IsVisible = false;
            // The title comes from the list item and is set only when the definition has a List.
            if(fieldModel.FieldDefinition.List != null)
                Lbl.Text = fieldModel.ListItem.GetName(viewModel.CodeLanguage);
            var hightlights = ExtraParameterHelper.GetParameterBoolValue(fieldModel.FieldDefinition.ExtraParameter, "highlightTitleIfAnyValue");
            if (hightlights != null) _highlightTitleOnValues = hightlights.Value;
        }

        public override void AddControls(List<IFormFieldControl> children)
        {
            // An empty list returns early and leaves the expander content as it was.
            if (!children.Any()) return; 
            GridContainer.CreateRowAndColumnDefinitions(children);
            // Every child must be a View, or the cast throws InvalidCastException.
            children.ForEach(f => GridContainer.Children.Add((View)f));
            ExpanderContent.Content = GridContainer;
        }

        private void HighlightTitle(bool isHightlighted)
        {
            Lbl.FontAttributes = isHightlighted ? FontAttributes.Bold : FontAttributes.None;
            HasValueIcon.IsVisible = isHightlighted;
            GrdHeader.BackgroundColor = isHightlighted ? Color.FromHex("#D9E4EB") : Color.FromHex("#F6F6F6");
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            foreach (var field in GridContainer.Children)
            {
                (field as IFormFieldControl)?.OnAppearing();
            }
            if (_highlightTitleOnValues)
            {
                // The children's OnAppearing calls run first, so the value check comes after them.
                HighlightTitle(HasAnyChildValue(null));
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            foreach (var field in GridContainer.Children)
            {
                (field as IFormFieldControl)?.OnDisappearing();
            }
        }

        private void OnExpanderHeaderTapped(object sender, EventArgs e)
        {
            if (_highlightTitleOnValues)
            {
                // The highlight is recomputed before the toggle, so values entered while the
                // section was open show up on the next tap.
                HighlightTitle(HasAnyChildValue(null));
            }

            // The toggle maps null to true, true to false and false to true. The model type found
            // in BindingContext decides which instance changes, because the DynamicFieldModel
            // constructor leaves Source unset.
            if (BindingContext is DynamicFieldModel fieldModel)
                fieldModel.ValueBl = !fieldModel.ValueBl ?? true;
            else 
                Source.ValueBl = !Source.ValueBl ?? true;
        }
    }
}
