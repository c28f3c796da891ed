/*
 * Treats every FormType whose enum value is at or after InfKubaForm as such a form.
 */
namespace LanraVel.Common.Model.Enums
{
    public static class FormTypeExtensions
    {
        public static bool IsInfKubaForm(FormType fieldType) => fieldType >= FormType.InfKubaForm;
    }
}
