/*
 * Shows a form field's list items as a segmented control and keeps the field's stored value in
 * step with the chosen segment. A second control shows the field's history value. The constructor
 * sets Source, and InitSource builds the entries from the sorted list items and subscribes to
 * changes of Source.Values. Taps go through SegmentedControl_SelectedSegmentChanged, which
 * replaces the first stored value. Outside edits of the values go through RefreshSelectedItem. The
 * _selectedSegmentChanging flag stops RefreshSelectedItem from reacting to the handler's own
 * edits, and Dispose removes both subscriptions.
 */
namespace LanraVel.Client.Common.Views.Form.FormFields;

using System;
using System.Collections.Specialized;
using System.Linq;
using Controls;
using Base;
using Common;

using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.Tools;
using LanraVel.Client.Common.ViewModels.Form;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class UnitSegmentedControl : FormFieldControlBase
{
    private ListModel _listModel;
    /// <summary>
    /// Segment positions match this list's order, so a segment index is used directly as an index
    /// into it.
    /// </summary>
    private System.Collections.Generic.List<ListItemModel> _itemsSource;
    /// <summary>
    /// True only while SegmentedControl_SelectedSegmentChanged is changing Source.Values.
    /// </summary>
    private bool _selectedSegmentChanging;

    public UnitSegmentedControl(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
    {
        InitializeComponent();
        this.Source = field;
        this.InitSource(viewModel.CodeLanguage);
        SegmentedControl.SelectedSegmentChanged += SegmentedControl_SelectedSegmentChanged;
    }

    private void InitSource(string codeLanguage)
    {
        this.BindingContext = this.Source;
        if (this.Source == null)
        {
            return;
        }
        this.BindToViewModel();
        
        // Re-syncs the selected segment whenever the field's values change from anywhere.
        this.Source.Values.CollectionChanged += RefreshSelectedItem;

        this.SegmentedControl.SetExtraParameters(this.Source.FormFieldDefinition.ExtraParameter);
        this.Lbl.Text = this.Source.FormFieldDefinition.GetName(ViewModel.CodeLanguage);
        this.Lbl.IsVisible = !string.IsNullOrEmpty(this.Lbl.Text);
        var margin = ExtraParameterHelperExtension.GetParameterThicknessValue(this.Source.FormFieldDefinition.ExtraParameter, "margin");
        // When the label is hidden and a margin parameter is set, the control's margin is set to
        // zero.
        if (this.Lbl.IsVisible == false && margin != null)
        {
            this.SegmentedControl.Margin = new Thickness(0);
        }
        var height = this.Source.FormFieldDefinition.ExtraParameter.GetParameterIntValue("height");
        if (height.HasValue)
        {
            this.SegmentedControl.HeightRequest = height.Value;
        }

        this._listModel = this.Source.FormFieldDefinition.List;
        this._itemsSource = this._listModel?.GetAllItemsSorted();
        // Null when the definition has no List or GetAllItemsSorted gives null. The control is
        // then disabled and no entries or selection are set.
        if (this._itemsSource == null)
        {
            this.Source.ErrorMessage = "No list defined for this field";
            this.SegmentedControl.IsEnabled = false;
            return;
        }
        var displayByCode = this.Source.FormFieldDefinition.ExtraParameter.GetParameterBoolValue("displayByCode");
        var entries = "";
        if (displayByCode == true)
        {
            // Items with codes A, B and C give "A;B;C;", and the step below trims this to "A;B;C".
            entries = this._itemsSource.Aggregate(string.Empty, (current, item) => current + item.Code + ";");
        }
        else {
            entries = this._itemsSource.Aggregate(
            string.Empty,
            (current, item) =>
                current + item.GetName(codeLanguage) + ";");
        }

        // An empty item list gives an empty string, so the trim is skipped.
        if (entries.Length > 0)
        {
            entries = entries.Substring(0, entries.Length - 1);
        }

        this.SegmentedControl.Entries = entries;
        // Both controls get the same entries, so one index means the same item in each.
        this.SegmentedControlHistory.Entries = entries;

        this.RefreshSelectedItem(null, null);
        this.RefreshSelectedItemHistory();
    }

    public override void Dispose()
    {
        if (this.SegmentedControl != null)
        {
            this.SegmentedControl.SelectedSegmentChanged -= SegmentedControl_SelectedSegmentChanged;
            this.SegmentedControl.Dispose();   
        }

        if (this.Source != null) {
            this.Source.Values.CollectionChanged -= RefreshSelectedItem;
        }
        
        base.Dispose();
    }

private void SegmentedControl_SelectedSegmentChanged(object sender,
    Controls.SegmentedControl.SegmentedEventArgs selectedEventArgs)
{
    if (this.Source == null || this.SegmentedControl == null)
    {
        return;
    }

    // Removing and adding values raises CollectionChanged. The flag makes RefreshSelectedItem
    // return early, and the finally block clears it even if a step throws.
    this._selectedSegmentChanging = true;

    try
    {
        var selectedIndex = selectedEventArgs.SegmentIndex;
        var selected = selectedEventArgs.Value;

        var newItem = this._itemsSource[selectedEventArgs.SegmentIndex];
        // Only the first value is replaced. It is marked as deleted before being removed from
        // Values.
        var existing = this.Source.Values.FirstOrDefault();

        if (existing != null)
        {
            existing.Field.MarkAsDeleted(existing, true);
            this.Source.Values.Remove(existing);
        }

        // On deselection the old value is already gone, so the field is left empty and only the
        // segment index is dropped.
        if (!selected)
        {
            this.SegmentedControl.SelectedSegments.Remove(selectedIndex);
            return;
        }

        var newValue = ListItemValueModel.NewListItemValue(newItem, null);
        this.Source.AddNewValue(newValue);

        if (!string.IsNullOrEmpty(newItem.IconBackground))
        {
            this.SegmentedControl.TintColor = Color.FromHex(newItem.IconBackground);
        }
    }
    finally
    {
        this._selectedSegmentChanging = false;
    }
}


    /// <summary>
    /// Maps the first stored value back to a segment by matching its ValueListItemId against item
    /// Ids. For example, if Id 7 is the third sorted item, segment 2 is selected and tinted from
    /// that item's IconBackground.
    /// </summary>
    private void RefreshSelectedItem(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs s)
    {
        if(this._selectedSegmentChanging || this.Source == null)
            return;
    
        var selectedItem = this.Source.Values.FirstOrDefault();
        var likeRadioBtn = this.Source.FormFieldDefinition.ExtraParameter.GetParameterBoolValue("likeRadioBtn");
        ListItemModel listItemModel = null;
        // With likeRadioBtn set, an empty field is filled with the first item and segment 0 is
        // selected.
        if (selectedItem == null && likeRadioBtn == true)
        {
            listItemModel = this._itemsSource.FirstOrDefault();
            ListItemValueModel newValue = (ListItemValueModel)ListItemValueModel.NewListItemValue(listItemModel, null);
            this.Source.AddNewValue(newValue);
            this.SegmentedControl.SelectedSegments.Add(0);
        }
        else
        {
            listItemModel = selectedItem != null ? this._itemsSource.FirstOrDefault(i => i.Id == selectedItem?.ValueListItemId) : null;
        }

        // If there is no value, or the value matches no item, all segments are cleared and the
        // DarkAccentColor resource is used as the tint.
        if ((selectedItem == null && likeRadioBtn != true) || listItemModel == null)
        {
            this.SegmentedControl.TintColor = (Color)Application.Current.Resources["DarkAccentColor"];
            this.SegmentedControl.SelectedSegments.Clear();
        }
        else
        {
            this.SegmentedControl.TintColor = string.IsNullOrEmpty(listItemModel.IconBackground) ? (Color)Application.Current.Resources["DarkAccentColor"] : Color.FromHex(listItemModel.IconBackground);
            // Single-value fields drop any other selected segment before adding the matched one.
            if(this.Source.FormFieldDefinition.IsMultipleValues == false)
                this.SegmentedControl.SelectedSegments.Clear();
            this.SegmentedControl.SelectedSegments.Add(this._itemsSource.IndexOf(listItemModel));
        }
    }
    
    private void RefreshSelectedItemHistory()
    {
        // A null History or a null ValueId hides the history control.
        var selectedItem = this.Source.History?.ValueId;
        this.History.IsVisible = selectedItem.HasValue;
        if (!selectedItem.HasValue)
        {
            return;
        }

        // A history Id that matches no list item leaves the history control visible but with no
        // segment selected.
        var listItemModel = this._itemsSource.FirstOrDefault(i => i.Id == selectedItem);
        if (listItemModel == null)
        {
            return;
        }
        this.SegmentedControlHistory.SelectedSegments.Add(this._itemsSource.IndexOf(listItemModel));
        this.SegmentedControlHistory.TintColor = string.IsNullOrEmpty(listItemModel.IconBackground) ? (Color)Application.Current.Resources["DarkAccentColor"] : Color.FromHex(listItemModel.IconBackground);
    }
}
