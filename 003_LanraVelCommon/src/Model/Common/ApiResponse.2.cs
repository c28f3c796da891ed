using System.Text.Json;

namespace LanraVel.Common.Model.Common
{
  /// <summary>
  /// Success reply that carries the serialized payload and its type.
  /// </summary>
  public class ApiResponse<T> : ApiResponse
  {
      public ApiResponse(T tObj)
      {
          ResultJson = JsonSerializer.Serialize(tObj);
          ResultType = typeof(T);
          Succeed = true;
      }
  }
}
