/*
 * Records a value won into a bucket, with account, terminal, optional play session and an award
 * flag.
 */
using Bralavia.Buckets.Application.Services;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class WonBucketDto : ObjectBase<WonBucketDto>
  {
    public decimal WonValue { get; set; }
    /// <summary>
    /// Nullable, unlike AccountId and TerminalId, so null marks a win without a play session.
    /// </summary>
    public long? PlaySessionId { get; set; }
    public long AccountId { get; set; }
    public long TerminalId { get; set; }
    public string TerminalName { get; set; }
    public bool ValueHaveToBeAwarded { get; set; }
  }
}
