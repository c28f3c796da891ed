// Stands in for the Syncfusion.SfComboBox.XForms namespaces that LanraVel.Client.Common imports but uses nothing from
// (the combo box itself lives in Syncfusion.XForms.ComboBox); each holds only an internal placeholder.
namespace Syncfusion.SfComboBox.XForms
{
    internal static class ComboBoxPlaceholder
    {
    }
}

namespace Syncfusion.SfComboBox.XForms.DataSource
{
    internal static class ComboBoxDataSourcePlaceholder
    {
    }
}
