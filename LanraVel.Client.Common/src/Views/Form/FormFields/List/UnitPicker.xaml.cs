/*
 * Runs a form picker field that edits the list values of a field model and keeps three things in
 * step: the model's Values collection, the picker's selected index and a ListView of chosen
 * values. InitSource builds the picker items from the field's list definition. It puts 'None',
 * optional free text and existing external values in front. It shows the current selection, may
 * start LoadDynamicListAsync to merge loaded items through SetItemsSource, and only then attaches
 * the selection handlers. OnSelectedItemChanged turns user picks into added or removed values, and
 * RefreshSelectedItems mirrors the result back. Three flags stop programmatic index changes from
 * being taken as user picks.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels.Form;
using static LanraVel.Common.Constants;
using LanraVel.Common.Framework.Extensions;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitPicker
    {
        /// <summary>
        /// List definition taken from the field in InitSource and later passed to the view model by
        /// LoadDynamicListAsync.
        /// </summary>
        private ListModel _listModel;
        /// <summary>
        /// Selection events are ignored until the view has appeared or the picker got focus, so
        /// index changes made while the field is set up never write values.
        /// </summary>
        private bool _hasAppeared;
        /// <summary>
        /// True while OnSelectedItemChanged runs, so SelectedIndex changes it makes itself do not
        /// re-enter it.
        /// </summary>
        private bool _selectingItemChanged;
        /// <summary>
        /// True while RefreshSelectedItems sets the picker index, so the SelectedIndexChanged this
        /// causes is ignored.
        /// </summary>
        private bool _isRefreshingSelectedItems;

        public IList ItemsSource => LstPicker.ItemsSource;

        public StackLayout ChildrenLayout => _childrenLayout;

        /// <summary>
        /// A Xamarin.Forms Picker index of -1 means no item is shown as selected; multi-select
        /// fields reset to this after every pick.
        /// </summary>
        private int _noSelectionListItemIndex = -1;
        /// <summary>
        /// Free text sits directly after 'None' at index 0, which is why the value inserts use
        /// index 2 when free text is enabled and 1 otherwise.
        /// </summary>
        private int _freeTxtListItemIndex = 1;
        
        /// <summary>
        /// Picker field bound to a SelvedexObjectFieldModel. The picker list is laid out as: index
        /// 0 'None', then 'free text' at index 1 when enabled, then external and dynamically loaded
        /// items, then the configured list items.
        /// </summary>
        public UnitPicker(FormViewModel viewModel, SelvedexObjectFieldModel field)
            : base(viewModel)
        {
            // Must run first because InitSource reads the XAML elements (Lbl, LstPicker,
            // LstViewSeletedItems).
            InitializeComponent();

            Source = field;
            // InitSource is async void, so the constructor returns before the first selection
            // refresh and the handler wiring have finished.
            InitSource(ViewModel.CodeLanguage);
        }

        private async void InitSource(string codeLanguage)
        {
            // The binding context is set even when Source is null, before the early return below.
            BindingContext = Source;

            if (Source == null)
            {
                return;
            }

            BindToViewModel();
            // Any later add or remove on Values, including ones made by this class, triggers a
            // refresh of the picker and the ListView.
            Source.Values.CollectionChanged += OnSourceValuesCollectionChanged;

            Lbl.Text = Source.FormFieldDefinition.GetName(ViewModel.CodeLanguage);
            Lbl.IsVisible = !string.IsNullOrEmpty(Lbl.Text);

            // Item text binds to the name property for the current language, e.g. NameFr for "fr".
            LstPicker.ItemDisplayBinding = new Binding { Path = GetSelectedTextPath(ViewModel.CodeLanguage) };

            if (Source.FormFieldDefinition.IsReadOnly)
            {
                // Set no title for read only fields
                LstPicker.Title = string.Empty;
            }

            _listModel = Source.FormFieldDefinition.List;

            // A null result, from a missing list model or from GetAllItemsSorted, shows an error
            // and disables the picker.
            var itemsSource = _listModel?.GetAllItemsSorted();

            if (itemsSource == null)
            {
                Source.ErrorMessage = "No list defined for this field";
                LstPicker.IsEnabled = false;

                return;
            }
            
            // Insert 'None' selection.

            var noneLabel = ResStrings.None_Lbl;

            // Its Id is what OnSelectedItemChanged checks to treat a pick as 'None'.
            itemsSource.Insert(0, new ListItemModel()
            {
                Id = ListItem.NoValueId,
                NameDe = noneLabel,
                NameEn = noneLabel,
                NameIt = noneLabel,
                NameFr = noneLabel,
            });
            
            // Insert 'free text' option

            if (Source.FormFieldDefinition.LstIsFreeTextEnabled)
            {
                var text = ResStrings.FreeText_Lbl;

                itemsSource.Insert(_freeTxtListItemIndex, new ListItemModel()
                {
                    Id = ListItem.FreeTextId,
                    NameDe = text,
                    NameEn = text,
                    NameFr = text,
                    NameIt = text,
                });
            }

            // Add all non standard values (e.g. external values, previously user selected)

            foreach (var v in Source.Values.OrderByDescending(v => v.Order).Where(s => s.ValueExternalItemId.HasValue))
            {
                // Values are walked in descending Order and each is inserted at the same index, so
                // they end up ascending; orders 2 then 1 inserted at index 1 leave 1 before 2.
                var index = Source.FormFieldDefinition.LstIsFreeTextEnabled ? 2 : 1;

                // The item takes the value's own Id, which OnSelectedItemChanged later compares
                // with ValueExternalItemId to avoid adding it twice.
                itemsSource.Insert(index, new ListItemModel()
                {
                    Id = v.Id,
                    NameEn = v.ValueStr,
                    NameDe = v.ValueStr,
                    NameFr = v.ValueStr,
                    NameIt = v.ValueStr,
                    Code = v.ValueExternalCode,
                    ExternalItemKey = v.ValueExternalKey,
                    IsExternalItem = true // set to true to allow to set the ExternalItemRef (ListItemCode) when the ListItemExternal is not loaded
                });
            }

            // Assigned before the selection handlers are attached, so this does not reach
            // OnSelectedItemChanged.
            LstPicker.ItemsSource = itemsSource;

            await RefreshSelectedItems();

            // Do external loading before attaching the selected item changed event handler.

            if (_listModel.SourceType != ListSourceType.Local)
            {
                // Not awaited: loading runs alongside the handler wiring below and later replaces
                // the items through SetItemsSource.
                LoadDynamicListAsync();
            }

            // The .Unfocused event is never called on Android

            if (Device.RuntimePlatform == Device.iOS)
            {
                LstPicker.Unfocused += OnSelectedItemChanged; // Unfocused does not load observable collection (as .SelectedIndexChanged does) Therefore we need to assign the SelectedIndex in the event handler:
            }
            else
            {
                LstPicker.SelectedIndexChanged += OnSelectedItemChanged; // .SelectedIndexChanged => update observable collection => UWP throws NullReferenceException if triggered before the observable collection is loaded (I don't know why)
            }

            // Focus also opens the _hasAppeared gate, so picks are handled even when OnAppearing
            // was not called.
            LstPicker.Focused += LstPicker_Focused;

            // The ListView only displays chosen values; clearing SelectedItem keeps rows from
            // staying highlighted after a tap.
            LstViewSeletedItems.ItemSelected += (sender, e) =>
            {
                ((ListView) sender).SelectedItem = null;
            };
        }

        private async void OnSourceValuesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            await RefreshSelectedItems();
        }

        public override void Dispose()
        {
            if (Source != null)
            {
                Source.Values.CollectionChanged -= OnSourceValuesCollectionChanged;
            }

            if (LstPicker != null)
            {
                // Both picker handlers are removed whatever the platform; removing a delegate that
                // was never added leaves the event unchanged.
                LstPicker.Unfocused -= OnSelectedItemChanged;
                LstPicker.Focused -= LstPicker_Focused;
                LstPicker.SelectedIndexChanged -= OnSelectedItemChanged;
            }

            if (LstViewSeletedItems != null)
            {
                LstViewSeletedItems.ItemSelected -= (sender, e) =>
                {
                    ((ListView) sender).SelectedItem = null;
                };
            }

            base.Dispose();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            _hasAppeared = true;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _hasAppeared = false;
        }

        private void LstPicker_Focused(object sender, FocusEventArgs e)
        {
            _hasAppeared = true;
        }

        /// <summary>
        /// Replaces the picker items on the main thread and then reapplies the selection to the new
        /// list, because the selected index refers to positions in the old list.
        /// </summary>
        internal async void SetItemsSource(IList items)
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {
                LstPicker.ItemsSource = null;

                // Need to reset the items source because of iOS
                // Also looks like we need to set it to null

                LstPicker.ItemsSource = items;
            });

            await RefreshSelectedItems();
        }

        private async void OnSelectedItemChanged(object sender, EventArgs eventArgs)
        {
            // Ignores events before the view is shown and those raised by RefreshSelectedItems
            // setting SelectedIndex.
            if (!_hasAppeared || _isRefreshingSelectedItems)
            {
                return;
            }

            var selectedItem = LstPicker.SelectedItem as ListItemModel;

            if (selectedItem == null || _selectingItemChanged)
            {
                return;
            }

            try
            {
                _selectingItemChanged = true;

                // In single-select, 'None' clears all values; in multi-select values stay and the
                // refresh only resets the picker.
                if (selectedItem.Id == ListItem.NoValueId) // none has been selected => delete all values
                {
                    if (!Source.FormFieldDefinition.LstIsMultiSelect)
                    {
                        ClearSelectedValues();
                    }

                    await RefreshSelectedItems();
                }
                else
                {
                    if (Source.FormFieldDefinition.LstIsMultiSelect)
                    {
                        if (selectedItem.IsFreeText ||
                            Source.Values.Any(i => i.ValueListItemId == selectedItem.Id))
                        {
                            // Multi-select ignores free text and items already chosen; the index
                            // reset raises the event again, but _selectingItemChanged makes that
                            // call return at once.
                            LstPicker.SelectedIndex = _noSelectionListItemIndex;

                            return;
                        }
                    }
                    else
                    {
                        // Picking free text again keeps an existing non-empty free-text value,
                        // i.e. a first value with text and no external item id; the nullable
                        // comparison is true only in that case.
                        if (selectedItem.IsFreeText && !string.IsNullOrEmpty(Source.Values.FirstOrDefault()?.ValueStr) && !Source.Values.FirstOrDefault()?.ValueExternalItemId.HasValue == true)
                        {
                            return; // Free text change does not trigger a refresh now.
                        }

                        // Re-picking the item already chosen changes nothing.
                        if (Source.Values.Any(i => i.ValueListItemId == selectedItem.Id))
                        {
                            return;
                        }

                        // Single-select replaces the previous value, so old values are removed
                        // before the new one is added.
                        ClearSelectedValues();
                    }

                    if (selectedItem.IsFreeText)
                    {
                        // A free-text value starts with an empty string as its text.
                        Source.AddNewValue(ListItemValueModel.NewFreeTextItemValue(string.Empty));
                    }
                    else if (selectedItem.IsExternalItem)
                    {
                        // An external item already held as a value is not added a second time.
                        if (Source.Values.All(o => o.ValueExternalItemId != selectedItem.Id))
                        {
                            var externalValue = ListItemValueModel.NewExternalItemValue(selectedItem.Id, selectedItem.GetName(ViewModel.CodeLanguage));
                            externalValue.ListItem = selectedItem;
                            externalValue.ValueExternalKey = selectedItem.ExternalItemKey;
                            externalValue.ValueExternalCode = selectedItem.Code;
                            Source.AddNewValue(externalValue);

                            // Hook for subclasses; it does nothing here.
                            ExternalItemSelected(selectedItem.Id);

                            Source.NotifyPropertyChanged(nameof(Source.Values));
                        }
                    }
                    else
                    {
                        var value = ListItemValueModel.NewListItemValue(selectedItem);
                        Source.AddNewValue(value);
                    }

                    await RefreshSelectedItems();
                }
            }
            finally
            {
                _selectingItemChanged = false;
            }
        }

        /// <summary>
        /// Builds "nameen", replaces "en" with the language code ("fr" gives "namefr") and matches
        /// it against ILocalizableItem property names in lower case, returning "NameFr". The code
        /// itself is not lowercased, so only lower-case codes can match; otherwise NameEn is used.
        /// </summary>
        private string GetSelectedTextPath(string codeLanguage)
        {
            // search for name field belonging to the chosen language (to find the field name)
            var searchedName = nameof(LanraVel.Common.Framework.Model.ILocalizableItem.NameEn).ToLower().Replace("en", codeLanguage);
            // returns the name of the field of ILocalizableItem with the searched name
            foreach (var property in typeof(ILocalizableItem).GetTypeInfo().DeclaredProperties)
            {
                if (property.Name.ToLower() == searchedName)
                {
                    return property.Name;
                }
            }

            // if not found return default field name
            return nameof(LanraVel.Common.Framework.Model.ILocalizableItem.NameEn);
        }

        private void ClearSelectedValues()
        {
            // Iterates over a copy because removing from the live collection while enumerating it
            // would throw.
            foreach (var v in Source.Values.ToList())
            {
                v.Field.MarkAsDeleted(v, true);
                Source.Values.Remove(v);
            }

            // Clears the field's text value too, so nothing of the old selection is left behind.
            Source.ValueStr = null;
        }

        protected async void RemoveListItem(object sender, EventArgs e)
        {
            // Reached from a context menu item whose CommandParameter holds the value to remove;
            // anything else is ignored.
            var value = (sender as MenuItem)?.CommandParameter as ListItemValueModel;
            
            if (value == null)
            {
                return;
            }

            value.Field.MarkAsDeleted(value, true);
            Source.Values.Remove(value);

            await RefreshSelectedItems();
        }

        /// <summary>
        /// Rebuilds the ListView rows in Order and sets the picker index from the current values;
        /// the flag is cleared in the finally inside the main-thread action, so it covers the index
        /// change.
        /// </summary>
        private async Task RefreshSelectedItems()
        {
            if (Source == null)
            {
                return;
            }

            _isRefreshingSelectedItems = true;
            
            await Device.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    LstViewSeletedItems.ItemsSource = Source.Values.OrderBy(v => v.Order).ToList();

                    // Refresh picker Selected index
                    if (Source.Values.Count > 0) // A list item (free text or option) is selected select this item in picker list
                    {
                        if (Source.FormFieldDefinition.LstIsMultiSelect)
                        {
                            LstPicker.SelectedIndex = _noSelectionListItemIndex; // reset picker view to none selection after a value has been selected
                        }
                        else
                        {
                            var frstValue = Source.Values.First();
                            // A free-text value (text without an external id) is shown in the
                            // ListView, and the picker index is left as it is.
                            if (frstValue.ValueStr != null && !frstValue.ValueExternalItemId.HasValue)
                            {
                                LstViewSeletedItems.IsVisible = true;
                            }
                            else
                            {
                                LstViewSeletedItems.IsVisible = false;

                                // FIRST search for the exact matching (prevents bugs) then search for partial matching
                                var selectedText = frstValue.ValueStr ?? frstValue.ListItem?.GetName(ViewModel.CodeLanguage);
                                // The exact match is tried first, so "Bern" selects "Bern" even if
                                // "(GEO) Bernina" comes earlier; with no match, IndexOf(null)
                                // gives -1 and nothing is selected.
                                var selection =
                                    !string.IsNullOrEmpty(selectedText)
                                    ? LstPicker.Items.FirstOrDefault(li => li == selectedText) ?? LstPicker.Items.FirstOrDefault(li => li.Contains(selectedText))
                                    : null;

                                LstPicker.SelectedIndex = LstPicker.Items.IndexOf(selection);
                            }
                        }
                    }
                    else // Select 'none' in picker
                    {
                        LstPicker.SelectedIndex = _noSelectionListItemIndex;
                    
                        LstViewSeletedItems.HeightRequest = 0;
                    }

                    // Sizes the ListView to its rows, e.g. 3 values at RowHeight 40 give 120, and
                    // 0 when there are no values.
                    LstViewSeletedItems.HeightRequest = LstViewSeletedItems.RowHeight * Source.Values.Count;
                }
                finally
                {
                    _isRefreshingSelectedItems = false;
                }
            });
        }

        /// <summary>
        /// Loads list items through the view model and inserts new ones after 'None' and free text
        /// with a "(GEO) " prefix. If the field has no values yet, it adds loaded items as values:
        /// only the first for single-select, all for multi-select. The merged list, sorted by
        /// Order, replaces the picker items; any exception is shown as the field's error message.
        /// </summary>
        private async void LoadDynamicListAsync()
        {
            try
            {
                Source.ErrorMessage = null;

                var id = Source.FormFieldDefinition.FormDefinitionId;
                var externalValues = await ViewModel.LoadDynamicListItemsAsync(_listModel, id);

                var index = Source.FormFieldDefinition.LstIsFreeTextEnabled ? 2 : 1;
                
                // Works on a copy of the current picker items, so the picker is not changed until
                // SetItemsSource.
                var itemsSource = ItemsSource.Cast<ListItemModel>().ToList();

                // Items whose Id is already listed are skipped; sorting uses NameDe before the
                // prefix is added.
                foreach (var item in externalValues.Where(item => itemsSource.All(i => i.Id != item.Id)).OrderBy(l => l.NameDe))
                {
                    // mark graphical map items
                    item.NameDe = $"(GEO) {item.NameDe}";
                    item.NameEn = $"(GEO) {item.NameEn}";
                    item.NameFr = $"(GEO) {item.NameFr}";
                    item.NameIt = $"(GEO) {item.NameIt}";

                    // The prefixed German name is checked against existing items, so same-name
                    // items are dropped and the index only advances after an insert.
                    if (!itemsSource.Any(i => i.NameDe == item.NameDe))
                    {
                        itemsSource.Insert(index, item);
                        index++;
                    }
                }
                    
                // Add default Textfield if no Item was selected
                if (Source.Values.Count == 0 && externalValues.Count > 0)
                {
                    foreach (var externalItem in externalValues)
                    {
                        var value = ListItemValueModel.NewExternalItemValue(externalItem.Id, externalItem.GetName(ViewModel.CodeLanguage));
                        value.ValueExternalCode = externalItem.Code;
                        value.ValueExternalKey = externalItem.ExternalItemKey;
                        Source.AddNewValue(value);
                        
                        // Select first if Non Multi select list
                        if (!Source.FormFieldDefinition.LstIsMultiSelect)
                        {
                            break;
                        }
                    }
                }

                // SetItemsSource is async void and is not awaited, so an exception raised inside
                // it is not caught by the catch below.
                SetItemsSource(itemsSource.OrderBy(s => s.Order).ToList());
            }
            catch (Exception e)
            {
                Source.ErrorMessage = e.Message;
            }
        }

        /// <summary>
        /// Called after an external item is added as a value; subclasses override it.
        /// </summary>
        public virtual void ExternalItemSelected(Guid? itemId)
        {
            
        }

        protected override void OnIsEnabledChanged(bool value)
        {
            base.OnIsEnabledChanged(value);

            // Disabled fields get the disabled background and a transparent unfocused color;
            // enabled ones go back to white and the base text color.
            SfInput.ContainerBackgroundColor = value ? Color.White : SelvedexColors.DisabledBackgroundColor;
            SfInput.UnfocusedColor = value ? SelvedexColors.BaseTextColor : Color.Transparent;
            LstPicker.IsEnabled = value;
        }
    }
}
