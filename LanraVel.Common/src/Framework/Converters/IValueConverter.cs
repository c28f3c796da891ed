/*
 * Contract for converting a value one way and back again, both as plain objects.
 */
namespace LanraVel.Common.Framework.Converters
{
    public interface IValueConverter
    {
        object Convert(object val);
        object ConvertBack(object val);
    }
}
