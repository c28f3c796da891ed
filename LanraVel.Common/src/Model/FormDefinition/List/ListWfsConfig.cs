/*
 * Holds three property names as strings, one each for id, code and value.
 */
namespace LanraVel.Common.Model.FormDefinition.List
{
    public class ListWfsConfig
    {
        public string PropertyNameId { get; set; }

        public string PropertyNameCode { get; set; }

        public string PropertyNameValue { get; set; }
    }
}
