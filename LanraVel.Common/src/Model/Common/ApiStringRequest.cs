/*
 * Request body wrapping a single string value.
 */
namespace LanraVel.Common.Model.Common
{
    public class ApiStringRequest
    {
        public string Content { get; set; }
    }
}
