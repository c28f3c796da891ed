// Stands in for Syncfusion's SfComboBox: a Xamarin.Forms view with an editable text box over a
// drop-down of its data source. Typing filters the drop-down (StartsWith or Contains on the display
// member) and highlights the typed text; tapping an item selects it, or adds it as a token in
// Token mode. Every change of SelectedItem raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = Create(nameof(DataSource), typeof(IEnumerable<object>), null);
        public static readonly BindableProperty DisplayMemberPathProperty = Create(nameof(DisplayMemberPath), typeof(string), null);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null,
            BindingMode.TwoWay, coerceValue: CoerceSelectedItem, propertyChanged: OnSelectedItemChanged);
        public static readonly BindableProperty MultiSelectModeProperty = Create(nameof(MultiSelectMode), typeof(MultiSelectMode), MultiSelectMode.None);
        public static readonly BindableProperty IsEditableModeProperty = Create(nameof(IsEditableMode), typeof(bool), false);
        public static readonly BindableProperty AllowFilteringProperty = Create(nameof(AllowFiltering), typeof(bool), false);
        public static readonly BindableProperty SuggestionModeProperty = Create(nameof(SuggestionMode), typeof(SuggestionMode), SuggestionMode.StartsWith);
        public static readonly BindableProperty TextHighlightModeProperty = Create(nameof(TextHighlightMode), typeof(OccurrenceMode), OccurrenceMode.None);
        public static readonly BindableProperty HighlightedTextColorProperty = Create(nameof(HighlightedTextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty HighlightedTextFontAttributesProperty = Create(nameof(HighlightedTextFontAttributes), typeof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty WatermarkProperty = Create(nameof(Watermark), typeof(string), null);
        public static readonly BindableProperty MaximumDropDownHeightProperty = Create(nameof(MaximumDropDownHeight), typeof(double), 400d);
        public static readonly BindableProperty DropDownItemHeightProperty = Create(nameof(DropDownItemHeight), typeof(double), 40d);
        public static readonly BindableProperty ItemPaddingProperty = Create(nameof(ItemPadding), typeof(Thickness), default(Thickness));
        public static readonly BindableProperty ShowSuggestionsOnFocusProperty = Create(nameof(ShowSuggestionsOnFocus), typeof(bool), false);
        public static readonly BindableProperty IsSelectedItemsVisibleInDropDownProperty = Create(nameof(IsSelectedItemsVisibleInDropDown), typeof(bool), true);
        public static readonly BindableProperty ShowClearButtonProperty = Create(nameof(ShowClearButton), typeof(bool), true);

        private readonly StackLayout _tokens = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4 };
        private readonly Entry _entry = new Entry();
        private readonly Label _clearButton = new Label { Text = "\u2715", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(8, 0) };
        private readonly StackLayout _rows = new StackLayout { Spacing = 0 };
        private readonly ScrollView _dropDown;
        private bool _settingText;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public SfComboBox()
        {
            _dropDown = new ScrollView { Content = _rows, IsVisible = false };
            var clearTap = new TapGestureRecognizer();
            clearTap.Tapped += (sender, e) => Clear();
            _clearButton.GestureRecognizers.Add(clearTap);
            _entry.TextChanged += (sender, e) =>
            {
                if (!_settingText && IsEditableMode)
                    ShowDropDown(e.NewTextValue);
                Refresh();
            };
            _entry.Focused += (sender, e) =>
            {
                // A read-only box opens its list on focus; an editable one only when asked to.
                if (ShowSuggestionsOnFocus || !IsEditableMode)
                    ShowDropDown(IsEditableMode ? _entry.Text : null);
            };
            Content = new StackLayout
            {
                Spacing = 0,
                Children = { _tokens, new Grid { Children = { _entry, _clearButton } }, _dropDown }
            };
            Refresh();
        }

        public IEnumerable<object> DataSource { get => (IEnumerable<object>)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        /// <summary>One item, or in Token mode an ObservableCollection&lt;object&gt; of the selected items (any list set here is copied into one).</summary>
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public MultiSelectMode MultiSelectMode { get => (MultiSelectMode)GetValue(MultiSelectModeProperty); set => SetValue(MultiSelectModeProperty, value); }
        public bool IsEditableMode { get => (bool)GetValue(IsEditableModeProperty); set => SetValue(IsEditableModeProperty, value); }
        public bool AllowFiltering { get => (bool)GetValue(AllowFilteringProperty); set => SetValue(AllowFilteringProperty, value); }
        public SuggestionMode SuggestionMode { get => (SuggestionMode)GetValue(SuggestionModeProperty); set => SetValue(SuggestionModeProperty, value); }
        public OccurrenceMode TextHighlightMode { get => (OccurrenceMode)GetValue(TextHighlightModeProperty); set => SetValue(TextHighlightModeProperty, value); }
        public Color HighlightedTextColor { get => (Color)GetValue(HighlightedTextColorProperty); set => SetValue(HighlightedTextColorProperty, value); }
        public FontAttributes HighlightedTextFontAttributes { get => (FontAttributes)GetValue(HighlightedTextFontAttributesProperty); set => SetValue(HighlightedTextFontAttributesProperty, value); }
        public string Watermark { get => (string)GetValue(WatermarkProperty); set => SetValue(WatermarkProperty, value); }
        public double MaximumDropDownHeight { get => (double)GetValue(MaximumDropDownHeightProperty); set => SetValue(MaximumDropDownHeightProperty, value); }
        public double DropDownItemHeight { get => (double)GetValue(DropDownItemHeightProperty); set => SetValue(DropDownItemHeightProperty, value); }
        public Thickness ItemPadding { get => (Thickness)GetValue(ItemPaddingProperty); set => SetValue(ItemPaddingProperty, value); }
        public bool ShowSuggestionsOnFocus { get => (bool)GetValue(ShowSuggestionsOnFocusProperty); set => SetValue(ShowSuggestionsOnFocusProperty, value); }
        public bool IsSelectedItemsVisibleInDropDown { get => (bool)GetValue(IsSelectedItemsVisibleInDropDownProperty); set => SetValue(IsSelectedItemsVisibleInDropDownProperty, value); }
        public bool ShowClearButton { get => (bool)GetValue(ShowClearButtonProperty); set => SetValue(ShowClearButtonProperty, value); }

        /// <summary>
        /// Only Token mode selects several items here, and any other MultiSelectMode value selects
        /// a single item. This differs from Syncfusion, whose Delimiter mode also selects several
        /// items and shows them in the text separated by its Delimiter.
        /// </summary>
        private bool IsTokenMode => MultiSelectMode == MultiSelectMode.Token;

        private IList<object> SelectedItems => IsTokenMode
            ? (SelectedItem as IList<object>) ?? new List<object>()
            : SelectedItem == null ? new List<object>() : new List<object> { SelectedItem };

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfComboBox), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((SfComboBox)bindable).Refresh());

        private static object CoerceSelectedItem(BindableObject bindable, object value)
        {
            var comboBox = (SfComboBox)bindable;
            if (comboBox.IsTokenMode && value is IEnumerable items && value is not string && value is not ObservableCollection<object>)
                return new ObservableCollection<object>(items.Cast<object>());
            return value;
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (SfComboBox)bindable;
            comboBox.Refresh();
            comboBox.SelectionChanged?.Invoke(comboBox, new SelectionChangedEventArgs(newValue ?? ""));
        }

        /// <summary>The items the drop-down offers for the typed text.</summary>
        private IEnumerable<object> Suggestions(string text)
        {
            IEnumerable<object> items = DataSource ?? Enumerable.Empty<object>();
            if (IsTokenMode && !IsSelectedItemsVisibleInDropDown)
                items = items.Where(i => !SelectedItems.Contains(i));
            if (!IsEditableMode || !AllowFiltering || string.IsNullOrEmpty(text))
                return items;
            return items.Where(i => SuggestionMode == SuggestionMode.Contains
                ? DisplayText(i).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0
                : DisplayText(i).StartsWith(text, StringComparison.CurrentCultureIgnoreCase));
        }

        private string DisplayText(object item)
        {
            if (item == null)
                return "";
            if (string.IsNullOrEmpty(DisplayMemberPath))
                return item.ToString();
            return item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString() ?? "";
        }

        private void ShowDropDown(string text)
        {
            _rows.Children.Clear();
            foreach (object item in Suggestions(text))
            {
                var row = new Label
                {
                    FormattedText = Highlight(DisplayText(item), text),
                    HeightRequest = DropDownItemHeight,
                    Padding = ItemPadding,
                    VerticalTextAlignment = TextAlignment.Center
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => Select(item);
                row.GestureRecognizers.Add(tap);
                _rows.Children.Add(row);
            }
            _dropDown.HeightRequest = Math.Min(MaximumDropDownHeight, _rows.Children.Count * DropDownItemHeight);
            _dropDown.IsVisible = _rows.Children.Count > 0;
        }

        private FormattedString Highlight(string display, string text)
        {
            var formatted = new FormattedString();
            int start = 0;
            if (!string.IsNullOrEmpty(text) && TextHighlightMode != OccurrenceMode.None)
            {
                int index;
                while ((index = display.IndexOf(text, start, StringComparison.CurrentCultureIgnoreCase)) >= 0)
                {
                    formatted.Spans.Add(new Span { Text = display.Substring(start, index - start) });
                    formatted.Spans.Add(new Span { Text = display.Substring(index, text.Length), TextColor = HighlightedTextColor, FontAttributes = HighlightedTextFontAttributes });
                    start = index + text.Length;
                    if (TextHighlightMode == OccurrenceMode.FirstOccurrence)
                        break;
                }
            }
            formatted.Spans.Add(new Span { Text = display.Substring(start) });
            return formatted;
        }

        private void Select(object item)
        {
            _dropDown.IsVisible = false;
            if (!IsTokenMode)
            {
                SelectedItem = item;
                return;
            }
            var selected = new ObservableCollection<object>(SelectedItems);
            if (!selected.Contains(item))
                selected.Add(item);
            SelectedItem = selected;
        }

        private void RemoveToken(object item)
        {
            var selected = new ObservableCollection<object>(SelectedItems);
            selected.Remove(item);
            SelectedItem = selected;
        }

        private void Clear()
        {
            _dropDown.IsVisible = false;
            SelectedItem = IsTokenMode ? new ObservableCollection<object>() : null;
        }

        private void Refresh()
        {
            _entry.Placeholder = Watermark;
            _entry.IsReadOnly = !IsEditableMode;
            _tokens.Children.Clear();
            if (IsTokenMode)
            {
                foreach (object item in SelectedItems)
                {
                    var token = new Label { Text = DisplayText(item) + " \u2715" };
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (sender, e) => RemoveToken(item);
                    token.GestureRecognizers.Add(tap);
                    _tokens.Children.Add(token);
                }
            }
            _tokens.IsVisible = _tokens.Children.Count > 0;
            string text = IsTokenMode ? "" : DisplayText(SelectedItem);
            if (!_entry.IsFocused && _entry.Text != text)
            {
                _settingText = true;
                _entry.Text = text;
                _settingText = false;
            }
            _clearButton.IsVisible = ShowClearButton && (SelectedItems.Count > 0 || !string.IsNullOrEmpty(_entry.Text));
        }
    }
}
