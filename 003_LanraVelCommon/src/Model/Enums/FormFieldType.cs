namespace LanraVel.Common.Model.Enums
{
    /// <summary>
    /// The values are numbered and not in order; keep the existing numbers, and 1000 marks Formula.
    /// </summary>
    public enum FormFieldType
    {
        TextField = 1,
        Numeric = 2,
        Date = 3,
        Time = 4,
        List = 5,
        RadioButton = 6,
        CheckBox = 7,
        Photo = 8,
        Voice = 9,
        Group = 10,
        Coordinates = 11,
        Bezugspunkt = 12,
        MapFile = 13,
        Hyperlink = 14,
        Axis = 15,
        Label = 16,
        PdfViewer = 25,
        NestedPdfViewer = 26,
        Signature = 18,
        SegmentedControl = 17,
        UserGroup = 19,
        User = 20,
        LabelNumeric = 21,
        ComboBox = 24,
        Button = 22,
        ExpanderControl = 23,
        Priority = 27,
        WorkflowBar = 28,
        MapWkt = 29,
        TreeView = 30,
        Container = 31,
        SubForm = 300,
        ParentForm = 301,
        NestedForm = 302,
        Composite = 400,
        Formula = 1000
    }
}
