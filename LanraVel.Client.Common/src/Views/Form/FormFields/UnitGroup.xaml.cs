/*
 * Shows a titled, bordered group of form field controls laid out in a grid, built from either a
 * SelvedexObjectFieldModel or a DynamicFieldModel. Each of these two constructors sets the view
 * model and binding context, runs InitializeComponent, may set the title label, and then reads
 * extra parameters that turn on title highlighting or border hiding. AddControls fills the grid
 * and places it in the group content. OnAppearing and OnDisappearing pass through to each child
 * that is an IFormFieldControl, and OnAppearing also applies the highlight and border settings.
 */
using System.Collections.Generic;
using System.Linq;
using LanraVel.Client.Common.Tools.Extensions;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitGroup : FormFieldsContainerBase
    {
        bool _highlightTitleOnValues;
        /// <summary>
        /// Created in the parameterless constructor, which both model constructors chain to through
        /// this(), so it is set before AddControls or the appearing handlers use it.
        /// </summary>
        Grid _gridContainer { get; set; }
        bool _hideBorder;

        public override Grid GridContainer => _gridContainer;

        public const double GRID_COLUMN_SPACING = 5;
        public const double GRID_ROW_SPACING = 5;

        public UnitGroup()
        {
            // The two-value Thickness gives a horizontal margin of 5 and a vertical margin of 5,
            // matching the spacing between cells.
            _gridContainer = new Grid
            {
                ColumnSpacing = GRID_COLUMN_SPACING,
                RowSpacing = GRID_ROW_SPACING,
                Margin = new Thickness(GRID_COLUMN_SPACING, GRID_ROW_SPACING)
            };
        }

        public UnitGroup(FormViewModel viewModel, SelvedexObjectFieldModel field) : this()
        {
            ViewModel = viewModel;
            InitializeComponent();
            Source = field;
            BindingContext = Source;
            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
            LoadExtraParams(Source.FormFieldDefinition.ExtraParameter);
        }

        public UnitGroup(FormViewModel viewModel, DynamicFieldModel fieldModel) : this()
        {
            ViewModel = viewModel;
            BindingContext = fieldModel;
            InitializeComponent();
            // The title is only set when the field definition has a list; otherwise Lbl.Text is
            // not changed here.
            if (fieldModel.FieldDefinition.List != null)
                Lbl.Text = fieldModel.ListItem.GetName(viewModel.CodeLanguage);
            LoadExtraParams(fieldModel.FieldDefinition.ExtraParameter);
        }

        void LoadExtraParams(string extraParam)
        {
            // The helper returns a nullable bool, so an explicit true, an explicit false and no
            // result are handled separately.
            var highlightTitleOnValues = ExtraParameterHelper.GetParameterBoolValue(extraParam, "highlightTitleIfAnyValue");

            if (highlightTitleOnValues.HasValue)
            {
                // With highlighting on, the title starts non-bold, and OnAppearing later makes it
                // bold only if a child holds a value.
                if (highlightTitleOnValues.Value)
                    Lbl.FontAttributes = FontAttributes.None;

                _highlightTitleOnValues = highlightTitleOnValues.Value;
            }

            // When the helper returns no value, the border is kept.
            _hideBorder = ExtraParameterHelper.GetParameterBoolValue(extraParam, "hideBorder") ?? false;
        }

        public override void AddControls(List<IFormFieldControl> children)
        {
            // An empty list returns early and leaves GroupContent unchanged.
            if (!children.Any())
                return;

            _gridContainer.CreateRowAndColumnDefinitions(children);
            // Every child must be a View, or the cast throws InvalidCastException.
            children.ForEach(f => _gridContainer.Children.Add((View)f));

            if (_hideBorder)
            {
                // Hiding the border also removes the grid's default margin of 5.
                _gridContainer.Padding = 0;
                _gridContainer.Margin = 0;
            }

            GroupContent.Content = _gridContainer;
        }

        private void HighlightTitle(bool isHightlighted)
        {
            Lbl.FontAttributes = isHightlighted ? FontAttributes.Bold : FontAttributes.None;
            HasValueIcon.IsVisible = isHightlighted;
        }

        private void HideBorder()
        {
            BorderContent.Padding = 0;
            BorderContent.Margin = 0;
            BorderContent.CornerRadius = 0;
            BorderContent.BorderColor = Color.Transparent;
            BorderContent.BackgroundColor = Color.Transparent;
            LabelContainer.IsVisible = false;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            foreach (var child in _gridContainer.Children)
                if (child is IFormFieldControl control)
                    control.OnAppearing();

            // The highlight is worked out again on every appearance, so it follows values that
            // changed while the page was hidden.
            if (_highlightTitleOnValues)
                HighlightTitle(HasAnyChildValue(null));

            if (_hideBorder)
                HideBorder();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            foreach (var child in _gridContainer.Children)
                if (child is IFormFieldControl control)
                    control.OnDisappearing();
        }
    }
}
