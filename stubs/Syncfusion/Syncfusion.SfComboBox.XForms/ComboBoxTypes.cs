// Stands in for the enums and event arguments of Syncfusion's SfComboBox.
using System;

namespace Syncfusion.XForms.ComboBox
{
    public enum MultiSelectMode
    {
        None,
        Token
    }

    public enum SuggestionMode
    {
        StartsWith,
        Contains
    }

    public enum OccurrenceMode
    {
        None,
        FirstOccurrence,
        MultipleOccurrence
    }

    /// <summary>Value is the selected item, the selected items (Token mode) or "" when nothing is selected.</summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
