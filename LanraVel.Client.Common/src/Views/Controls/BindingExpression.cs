namespace LanraVel.Client.Common.Views.Controls
{
    /// <summary>
    /// Values for x:Static in XAML.
    /// </summary>
    public static class BindingExpression
    {
        public static readonly string NewLine = System.Environment.NewLine;
    }
}
