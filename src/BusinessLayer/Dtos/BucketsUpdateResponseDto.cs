/*
 * Holds the result of a bucket update: a status flag, the value before and after the change, and a
 * log message.
 */
using Bralavia.Buckets.Application.Services;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class BucketsUpdateResponseDto : ObjectBase<BucketsUpdateResponseDto>
  {
    public bool Status { get; set; }
    public decimal OldValue { get; set; }
    public decimal NewValue { get; set; }
    public string LogMessage { get; set; }
  }
}
