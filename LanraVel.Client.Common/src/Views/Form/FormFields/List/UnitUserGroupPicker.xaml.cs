/*
 * Lets the user pick one user-group item from a list and keeps the form field's value collection
 * in step with that pick. Construction binds the field, fills the picker with the list's sorted
 * items behind a leading "none" entry, and listens to the value collection so that changes made
 * elsewhere reselect the matching item on the main thread. User picks go through
 * OnSelectedItemChanged, which replaces the stored values with a single new one, or with nothing
 * when "none" is picked. Three flags block unwanted writes: before the control appears, while a
 * refresh is pending, and while a pick is already being applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using static LanraVel.Common.Constants;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitUserGroupPicker : FormFieldControlBase
    {
        private ListModel _listModel;
        private bool _hasAppeared;
        private bool _isRefreshingSelectedItems;
        private bool _selectingItemChanged;

        public IList ItemsSource => LstPicker.ItemsSource;

        public UnitUserGroupPicker(FormViewModel viewModel, SelvedexObjectFieldModel field)
            : base(viewModel)
        {
            InitializeComponent();

            Source = field;
            InitSource();
        }

        #region Init controls
        private void InitSource()
        {
            BindingContext = Source;

            if (Source == null)
                return;

            BindToViewModel();
            Source.Values.CollectionChanged += RefreshSelectedItems;

            Lbl.Text = Source.FormFieldDefinition.GetName(ViewModel.CodeLanguage);

            // The display path follows the language code; for example, "de" resolves to NameDe.
            LstPicker.ItemDisplayBinding = new Binding(GetSelectedTextPath(ViewModel.CodeLanguage));

            _listModel = Source.FormFieldDefinition.List;
            var itemsSorted = _listModel?.GetAllItemsSorted();

            // Without a list the field shows an error and the picker is disabled, and no selection
            // handler is attached.
            if (itemsSorted == null)
            {
                Source.ErrorMessage = "No list defined for this field";
                LstPicker.IsEnabled = false;
                return;
            }

            var noneLbl = ResStrings.None_Lbl;
            // The "none" entry sits at index 0 and has the same label in every language.
            itemsSorted.Insert(0, new ListItemModel
            {
                Id = ListItem.NoValueId,
                NameDe = noneLbl,
                NameEn = noneLbl,
                NameIt = noneLbl,
                NameFr = noneLbl
            });
            LstPicker.ItemsSource = itemsSorted;

            // Selects the item that matches any value already stored on the field.
            RefreshSelectedItems(null, null);

            // On iOS a pick is applied when the picker loses focus rather than on every index
            // change.
            if (Device.RuntimePlatform == Device.iOS)
            {
                LstPicker.Unfocused += OnSelectedItemChanged;
            }
            else
            {
                LstPicker.SelectedIndexChanged += OnSelectedItemChanged;
            }
        }

        public override void Dispose()
        {
            if (Source != null)
            {
                Source.Values.CollectionChanged -= RefreshSelectedItems;
            }

            if (LstPicker != null)
            {
                // Both handlers are removed because only one was attached, depending on platform,
                // and removing a handler that was never added has no effect.
                LstPicker.Unfocused -= OnSelectedItemChanged;
                LstPicker.SelectedIndexChanged -= OnSelectedItemChanged;
            }

            base.Dispose();
        }
        #endregion

        #region Lifecycle
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Until this is set, selection events are ignored, so events raised while the picker
            // is first filled do not write values.
            _hasAppeared = true;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _hasAppeared = false;
        }
        #endregion

        #region Instance methods
        private void RefreshSelectedItems(object o, NotifyCollectionChangedEventArgs s)
        {
            {
                // The flag stays set until the selection has been applied on the main thread, so
                // the index change caused by setting SelectedItem does not write the values back.
                _isRefreshingSelectedItems = true;
                var itemsSource = (List<ListItemModel>)LstPicker.ItemsSource;
                Device.InvokeOnMainThreadAsync(() =>
                {
                    try
                    {
                        if (Source == null)
                            return;

                        // Only the first value's ValueUserGroupId is matched; when there are no
                        // values or no item has that id, nothing is selected.
                        LstPicker.SelectedItem = Source.Values.Any() ? itemsSource
                            .FirstOrDefault(i => i.Id == Source.Values.First().ValueUserGroupId) : null;
                    }
                    finally
                    {
                        _isRefreshingSelectedItems = false;
                    }
                });
            }
        }

        private void OnSelectedItemChanged(object sender, EventArgs eventArgs)
        {
            if (!_hasAppeared || _isRefreshingSelectedItems)
                return;

            if (!(LstPicker.SelectedItem is ListItemModel selectedItem))
                return;

            if (_selectingItemChanged)  // Avoid multiple selection
                return;

            try
            {
                _selectingItemChanged = true;

                // Values are cleared before the "none" check, so picking "none" leaves the field
                // empty.
                ClearSelectedValues();

                if (selectedItem.Id == ListItem.NoValueId)
                    return;

                var newValue = ListItemValueModel.NewUserGroupItemValue(selectedItem);
                Source.AddNewValue(newValue);
            }
            finally
            {
                _selectingItemChanged = false;
            }
        }

        private string GetSelectedTextPath(string codeLanguage)
        {
            // With "fr", for example, "nameen" becomes "namefr", which is matched against the
            // lowercased declared property names; when nothing matches, NameEn is used.
            var searchedName = nameof(ILocalizableItem.NameEn).ToLower().Replace("en", codeLanguage);

            foreach (var property in typeof(ILocalizableItem).GetTypeInfo().DeclaredProperties
                .Where(property => property.Name.ToLower() == searchedName))
            {
                return property.Name;
            }

            return nameof(ILocalizableItem.NameEn);
        }

        private void ClearSelectedValues()
        {
            // The collection is copied first so that removing items does not change the sequence
            // being enumerated.
            foreach (var value in Source.Values.ToList())
            {
                value.Field.MarkAsDeleted(value, true);
                Source.Values.Remove(value);
            }
            Source.ValueStr = null;
        }
        #endregion

        #region Overriden methods
        protected override void OnIsEnabledChanged(bool value)
        {
            base.OnIsEnabledChanged(value);
            // The inner input control follows the field's enabled state.
            SfInput.IsEnabled = value;
        }
        #endregion
    }
}
