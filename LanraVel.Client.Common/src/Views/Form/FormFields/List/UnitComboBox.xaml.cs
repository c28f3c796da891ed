/*
 * Shows a list field's defined items in a Syncfusion combo box, as a single choice or as tokens
 * for multi-select, and writes the user's picks back into the field's values. The constructor
 * binds the field and calls InitSource, which builds the items, sets language, read-only and
 * filter options, then preselects stored values. Selection events are ignored until OnAppearing
 * clears _isInitializing. After that, each selection change clears all stored values and re-adds
 * one per selected item. When free text is enabled, a popup adds a typed entry to the items and
 * the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using static LanraVel.Common.Constants;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.Tools;
using Syncfusion.XForms.ComboBox;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitComboBox : FormFieldControlBase
    {
        /// <summary>
        /// Set at the start of InitSource and cleared only in OnAppearing; while true, setting
        /// SelectedItem during setup cannot clear and re-add the values it was read from.
        /// </summary>
        private bool _isInitializing;

        /// <summary>
        /// Holds the text typed in the free-text popup; PopupLayout_OnClosed reads it and resets it
        /// to an empty string.
        /// </summary>
        public string? EntryPopupValue { get; set; }

        public UnitComboBox(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            InitializeComponent();

            Source = field;
            BindingContext = Source;
            // With a null field, all setup is skipped and the combo box gets no data source.
            if (Source == null)
                return;

            PopupLayout.PopupView.HeaderTitle = ResStrings.FreeText_Lbl;
            PopupLayout.PopupView.AcceptButtonText = ResStrings.Ok_Btn;
            Icon.IsVisible = Source.FormFieldDefinition.LstIsFreeTextEnabled;

            InitSource(ViewModel.CodeLanguage);
        }

        private void InitSource(string codeLanguage)
        {
            _isInitializing = true;
            Lbl.Text = Source.FormFieldDefinition.GetName(ViewModel.CodeLanguage);

            // Set ComboBox source from Definition (not from data values !!)
            List<ListItemModel>? allItems = Source.FormFieldDefinition.List?.GetAllItemsSorted();
            // Without a defined list, the field only gets an error message; the combo box stays
            // empty and the selection handler returns early for the same reason.
            if (allItems == null)
            {
                Source.ErrorMessage = "No list defined for this field";
                return;
            }

            if (!Source.FormFieldDefinition.LstIsMultiSelect)
            {
                // Add No value cell
                string noValueStr = ResStrings.None_Lbl;
                // Placed at index 0 so "None" heads the sorted list; its NoValueId lets the
                // selection handler treat it as an empty field.
                allItems.Insert(0, new ListItemModel()
                {
                    Id = ListItem.NoValueId,
                    NameDe = noValueStr,
                    NameEn = noValueStr,
                    NameIt = noValueStr,
                    NameFr = noValueStr
                });
            }
            else
            {
                ComboBox.MultiSelectMode = MultiSelectMode.Token;
            }

            // Allow free text
            if (Source.FormFieldDefinition.LstIsFreeTextEnabled)
            {
                // Stored values with no list item are free text; they are added as entries so they
                // can show as selected.
                Source.Values
                    .Where(v => v.ListItem == null && !string.IsNullOrEmpty(v.ValueStr))
                    .ForEach(v => { allItems.Add(ListItemModel.GetAsFreeText(v.ValueStr!)); });
            }

            ComboBox.DataSource = allItems;

            // Set display language
            switch (codeLanguage.ToLower())
            {
                // The language code is lower-cased first, so "FR" selects NameFr; any other code
                // falls back to NameEn.
                case "de": ComboBox.DisplayMemberPath = "NameDe"; break;
                case "fr": ComboBox.DisplayMemberPath = "NameFr"; break;
                case "it": ComboBox.DisplayMemberPath = "NameIt"; break;
                default: ComboBox.DisplayMemberPath = "NameEn"; break;
            }

            // Readonly
            if (Source.FormFieldDefinition.IsReadOnly)
            {
                ComboBox.IsEnabled = false;
                ComboBox.Watermark = ""; // If not disabled False, and no watermark -> change the watermark color
            }

            // Activate filtering mode
            bool? isFilterModeParam =
                ExtraParameterHelper.GetParameterBoolValue(Source.FormFieldDefinition.ExtraParameter,
                    "activateFilterMode");
            // Filtering is on unless the extra parameter is explicitly false; a missing parameter
            // gives null, which counts as true.
            if (isFilterModeParam ?? true)
            {
                ComboBox.IsEditableMode = true;
                ComboBox.AllowFiltering = true;
                ComboBox.SuggestionMode = SuggestionMode.Contains;
                ComboBox.TextHighlightMode = OccurrenceMode.MultipleOccurrence;
                ComboBox.HighlightedTextColor = Color.Red;
                ComboBox.HighlightedTextFontAttributes = FontAttributes.Bold;
            }

            ComboBox.ItemPadding = new Thickness(20, 5, 0, 0);

            // Initiate Values (should be after source of the native ComboBox defined !)
            if (Source.FormFieldDefinition.LstIsMultiSelect)
            {
                // Selected items follow the values' Order; free-text values become new free-text
                // items.
                ComboBox.SelectedItem = Source.Values.OrderBy(v => v.Order).Select(v => v.ListItem ?? ListItemModel.GetAsFreeText(v.ValueStr!)).ToArray();
            }
            else
            {
                ListItemValueModel? value = Source.Values.FirstOrDefault();
                if (value == null)
                    return;
                ComboBox.SelectedItem = value.ListItem ?? ListItemModel.GetAsFreeText(value.ValueStr!);
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            _isInitializing = false;
        }

        private void ComboBox_OnSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (_isInitializing)
                return;
            if (Source.FormFieldDefinition.List?.GetAllItemsSorted() == null)
                return;

            // Values are cleared before the empty check, so emptying the box removes every stored
            // value.
            ClearSelectedValues();

            if (e.Value.ToString() == "")
                return;

            if (!Source.FormFieldDefinition.LstIsMultiSelect)
            {
                // Add new single value
                ListItemModel singleItem = (ListItemModel)e.Value;
                // Choosing "None" leaves the field empty after the clear above.
                if (singleItem.Id == ListItem.NoValueId)
                    return;

                ListItemValueModel newValue = singleItem.IsFreeText
                        ? ListItemValueModel.NewFreeTextItemValue(singleItem.GetName(ViewModel.CodeLanguage))
                        : ListItemValueModel.NewListItemValue(singleItem);

                Source.AddNewValue(newValue);
            }
            else
            {
                // Add new multi select values
                if (e.Value is not IList items)
                    return;

                foreach (ListItemModel item in items)
                {
                    // A "No value" item ends the loop, so items after it are not added.
                    if (item.Id == ListItem.NoValueId) // In multi select we don't expect to have a "No value" item
                        return;

                    ListItemValueModel newValue = item.IsFreeText
                            ? ListItemValueModel.NewFreeTextItemValue(item.GetName(ViewModel.CodeLanguage))
                            : ListItemValueModel.NewListItemValue(item);
                    Source.AddNewValue(newValue);
                }
            }
        }

        private void ClearSelectedValues()
        {
            // Iterates a copy of the values, so the loop is unaffected if MarkAsDeleted changes
            // Source.Values.
            foreach (ListItemValueModel? v in Source.Values.ToList())
                v.Field.MarkAsDeleted(v, true);
            Source.ValueStr = null;
        }

        private void PopupLayout_OnClosed(object? sender, EventArgs e)
        {
            // Closing the popup with no text changes nothing.
            if (string.IsNullOrEmpty(EntryPopupValue))
                return;
            ListItemModel listItem = ListItemModel.GetAsFreeText(EntryPopupValue);

            // Add new value to data source and selected items
            List<object> allItems = ComboBox.DataSource.ToList();
            allItems.Add(listItem);
            ComboBox.DataSource = allItems;

            if (Source.FormFieldDefinition.LstIsMultiSelect)
            {
                ObservableCollection<object> selectedItems = (ObservableCollection<object>)ComboBox.SelectedItem;
                selectedItems.Add(listItem);
                ComboBox.SelectedItem = Source.FormFieldDefinition.LstIsMultiSelect
                    ? selectedItems.ToArray()
                    : selectedItems.Last();
            }
            else
            {
                ComboBox.SelectedItem = listItem;
                // In single select, the values are replaced directly by one free-text value
                // holding the typed text.
                Source.Values.Clear();
                Source.Values.Add(ListItemValueModel.NewFreeTextItemValue(EntryPopupValue));
            }

            // Cleared so a later close without typing adds nothing.
            EntryPopupValue = "";
        }

        private void BtnPlusFreeText_OnTapped(object sender, EventArgs e)
        {
            PopupLayout.Show();
        }
    }
}
