/*
 * Asks for a change to one customer bucket: account, bucket, operation and value, plus flags for
 * amount, gaming-day and level-point handling.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class UpdateCustomerBucketRequestDto : ObjectBase<UpdateCustomerBucketRequestDto>
  {
    public long AccountId { get; set; }
    public BucketId BucketId { get; set; }
    /// <summary>
    /// Nullable, so null means no initial value was supplied, unlike Value, which reads 0 when
    /// unset.
    /// </summary>
    public decimal? InitialValue { get; set; }
    public decimal Value { get; set; }
    public BucketOperation Operation { get; set; }
    public bool UpdateCustomerBucketAmount { get; set; }
    public bool UpdateCustomerBucketByGamingDay { get; set; }
    public bool ForceNotUpdateLevelPoints { get; set; }
    public int GamingDay { get; set; }
    public bool ParamBuckets { get; set; }
  }
}
