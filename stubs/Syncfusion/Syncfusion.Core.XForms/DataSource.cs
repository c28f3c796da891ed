// Stands in for Syncfusion's DataSource namespaces: LanraVel.Client.Common imports Syncfusion.DataSource and
// Syncfusion.DataSource.Extensions but uses nothing from them, so each holds only an internal
// placeholder that shadows no name (no extension methods that could hide LINQ).
namespace Syncfusion.DataSource
{
    internal static class DataSourcePlaceholder
    {
    }
}

namespace Syncfusion.DataSource.Extensions
{
    internal static class DataSourceExtensionsPlaceholder
    {
    }
}
