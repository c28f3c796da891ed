/*
 * A Grid-based segmented picker that builds one button per semicolon-separated entry, laid out in
 * rows, and tracks which segments are selected in SelectedSegments. A click runs a shared command
 * that calls SetSelection; SetSelection edits the collection according to the selection mode and
 * raises SelectedSegmentChanged. Every change to the collection repaints all buttons, and
 * TintColor repaints the selected ones. The itemsPerRow and likeRadioBtn options are read from the
 * extra-parameters string, so SetExtraParameters has to be called before Entries is assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using LanraVel.Common.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SegmentedControl : Grid
    {
        /// <summary>
        /// Value is true when the segment at SegmentIndex ends up selected after the change.
        /// </summary>
        public class SegmentedEventArgs : EventArgs
        {
            public SegmentedEventArgs(int segmentIndex, bool value)
            {
                SegmentIndex = segmentIndex;
                Value = value;
            }

            public int SegmentIndex { get; set; }
            public bool Value { get; set; }
        }

        private Color _tintColor = Color.FromHex("#FFB745B7");
        private string _extraParameters = null;

        public event EventHandler<SegmentedEventArgs> SelectedSegmentChanged;

        public string Entries
        {
            set
            {
                // A missing itemsPerRow puts every entry on a single row.
                var itemPerRow = ExtraParameterHelper.GetParameterIntValue(_extraParameters, "itemsPerRow");
                var items = value.Split(';');
                var sectN = itemPerRow ?? items.Length;
                // Example: 5 entries with itemsPerRow 3 gives sectN 3, rowN = ceil(5/3) = 2 and
                // coeff = 6 - 5 = 1, so one filler cell is needed.
                var rowN = (int)Math.Ceiling((decimal)items.Length / (decimal)sectN);
                var coeff = rowN * sectN - items.Length;

                int row = 0, col = 0;
                for (var i = 0; i < items.Length; i++)
                {
                    var text = items[i];
                    // CommandParameter is the entry index; because these buttons are added to
                    // Children first and in order, it also equals the child index used when
                    // repainting.
                    var bt = new Button
                    {
                        CornerRadius = 0,
                        Text = text,
                        BackgroundColor = Color.White,
                        TextColor = SelvedexColors.BaseTextColor,
                        BorderWidth = 0,
                        Command = _clickedCommand,
                        CommandParameter = i,
                        Padding = 0,
                        Margin = new Thickness(1, 1, col == sectN - 1 ? 1 : 0, row == rowN - 1 ? 1 : 0),
                    };

                    // Columns are created only while the first row is being filled, so the grid
                    // has one column per cell of that row.
                    if (row == 0)
                        ColumnDefinitions.Add(new ColumnDefinition());
                    Children.Add(bt, col, row);
                    col++;
                    if (col > sectN - 1)
                    {
                        row++;
                        col = 0;
                    }
                }

                // Disabled blank buttons fill the rest of the last row so its separator lines
                // match the full rows. In the 5-entry example, one filler lands at column 2 of row
                // 1.
                for (var i = 0; i < coeff; i++)
                {
                    var bt = new Button
                    {
                        IsEnabled = false,
                        BackgroundColor = Color.White,
                        BorderWidth = 0,
                        CornerRadius = 0,
                        Margin = new Thickness(1, 1, col == sectN - 1 ? 1 : 0, 1),
                    };

                    Children.Add(bt, col, row);
                    col++;
                }
            }
        }

        public Color TintColor
        {
            get => _tintColor;
            set
            {
                _tintColor = value;
                // Only segments that are currently selected use the tint, so only those are
                // repainted.
                if (SelectedSegments.Any())
                {
                    foreach (var selectedSegment in SelectedSegments)
                    {
                        UpdateSelectedLayout(true, selectedSegment);
                    }
                }
            }
        }

        public ObservableCollection<int> SelectedSegments { get; } = new ObservableCollection<int>();
        private readonly Command<int> _clickedCommand;
        public bool IsMultipleValues { get; set; }

        public SegmentedControl()
        {
            ColumnSpacing = 0;
            RowSpacing = 0;
            Padding = 0;
            Margin = 0;
            // The background is only visible through the button margins, where it draws the
            // separator lines.
            BackgroundColor = IsEnabled ? (Color)Application.Current.Resources["BaseTextColor"] : Color.Transparent;
            HeightRequest = 42;
            // Clicking a segment asks for the opposite of its current state, so a selected segment
            // is requested off and an unselected one on.
            _clickedCommand = new Command<int>(i => { SetSelection(i, !SelectedSegments.Contains(i)); });
            SelectedSegments.CollectionChanged += SelectedSegments_CollectionChanged;
        }

        public void Dispose()
        {
            SelectedSegments.CollectionChanged -= SelectedSegments_CollectionChanged;
        }

        /// <summary>
        /// Repaints every Button child according to whether its child index is in SelectedSegments.
        /// Each Clear, Add or Remove raises this handler, so one click can repaint the buttons more
        /// than once.
        /// </summary>
        private void SelectedSegments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            for (var i = 0; i < Children.Count; i++)
            {
                if (Children[i].GetType() != typeof(Button))
                    continue;
                UpdateSelectedLayout(SelectedSegments.Contains(i), i);
            }
        }

        public void SetExtraParameters(string extraParameters)
        {
            _extraParameters = extraParameters;
        }

        private void SetSelection(int selectedBtnIndex, bool isSelected)
        {
            // In radio-like mode, clicking the segment that is already selected changes nothing,
            // and clicking another one replaces the selection. With IsMultipleValues set, this
            // option is ignored.
            var isLikedBtn = ExtraParameterHelper.GetParameterBoolValue(_extraParameters, "likeRadioBtn") ?? false;

            if (IsMultipleValues)
                isLikedBtn = false;

            if (isLikedBtn && SelectedSegments.Contains(selectedBtnIndex) && !IsMultipleValues)
                return;

            if (isLikedBtn && !SelectedSegments.Contains(selectedBtnIndex) && !IsMultipleValues)
            {
                SelectedSegments.Clear();
            }

            // Plain single mode always clears first, so clicking the selected segment leaves
            // nothing selected, and clicking another selects only that one.
            if (!isLikedBtn && !IsMultipleValues)
            {
                SelectedSegments.Clear();
            }

            // In multiple mode nothing is cleared, so each click only toggles its own segment.
            if (isSelected)
            {
                SelectedSegments.Add(selectedBtnIndex);
            }
            else
            {
                SelectedSegments.Remove(selectedBtnIndex);
            }

            SelectedSegmentChanged?.Invoke(this, new SegmentedEventArgs(selectedBtnIndex, SelectedSegments.Contains(selectedBtnIndex)));
        }

        private async void UpdateSelectedLayout(bool isSelected, int btnIndex)
        {
            // Out-of-range indices are ignored; the type check inside also skips any non-button
            // child.
            if (btnIndex < 0 || btnIndex >= Children.Count)
                return;

            await Device.InvokeOnMainThreadAsync(() =>
            {
                if (Children[btnIndex].GetType() != typeof(Button))
                    return;

                var bt = (Button)Children[btnIndex];
                bt.BackgroundColor = isSelected ? TintColor : Color.White;
                // Text switches to the inverse color only when the background equals the
                // DarkAccentColor resource, which happens when that color is used as the tint.
                bt.TextColor = bt.BackgroundColor == (Color)Application.Current.Resources["DarkAccentColor"]
                    ? SelvedexColors.InverseTextColor
                    : SelvedexColors.BaseTextColor;
            });
        }

        public void UpdateIsEnabled(bool value)
        {
            Device.InvokeOnMainThreadAsync(() =>
            {
                IsEnabled = value;
                BackgroundColor = IsEnabled ? (Color)Application.Current.Resources["BaseTextColor"] : Color.Transparent;
                foreach (var child in Children)
                {
                    var bt = (Button)child;
                }
            });
        }

        protected override void ChangeVisualState()
        {
            base.ChangeVisualState();
            // When disabled, this sets LightGray, whereas the constructor and UpdateIsEnabled use
            // Transparent.
            BackgroundColor = IsEnabled ? (Color)Application.Current.Resources["BaseTextColor"] : Color.LightGray;
        }
    }
}
