/*
 * Response envelope with a success flag, the result's type, the result as JSON and an error
 * message. The generic form serializes a success value, the exception constructor records a
 * failure, and GetJsonResult reads the JSON back.
 */
using LanraVel.Common.Framework.Converters;
using System;
using System.Text.Json;

namespace LanraVel.Common.Model.Common
{
    public class ApiResponse
    {
        public bool Succeed { get; set; }
        public Type ResultType { get; set; }
        public string ResultJson { get; set; }
        public string ErrorMessage { get; set; }

        public ApiResponse()
        {
        }

        public ApiResponse(Exception ex)
        {
            Succeed = false;
            ErrorMessage = ex.Message;
            ResultType = ex.GetType();
            // Serializing an exception can throw; ResultJson then stays null, but the message and
            // type are still kept.
            try
            {
                this.ResultJson = JsonSerializer.Serialize(ex);
            }
            catch {}
        }

        public T GetJsonResult<T>(out Exception ex)
        {
            return JsonHelper.DeserializeObjectOrDefault<T>(ResultJson, out ex);
        }
    }

    public class ApiResponse<T> : ApiResponse
    {
        public ApiResponse(T tObj)
        {
            // Written with default options and read back through JsonHelper, whose
            // case-insensitive matching binds these PascalCase names.
            ResultJson = JsonSerializer.Serialize(tObj);
            ResultType = typeof(T);
            Succeed = true;
        }
    }
}
