/*
 * Wraps any payload of type T with a success flag and a message. DataOut is default(T) until set.
 */
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class ResponseDto<T> : ObjectBase<ResponseDto<T>>
  {
    public bool Success { get; set; }
    public string Message { get; set; }
    public T DataOut { get; set; }
  }
}
