namespace Unit.Common.Model.Map.MapElements
{
    /// <summary>
    /// One element of a stroke pattern, e.g. "DOT".
    /// </summary>
    public class LinePatternItem
    {
        public string Type { get; set; }
    }
}
