/*
 * Gives a bucket's accrued value for an account with its A and B factors and K flag; BucketId here
 * is a plain long, not the BucketId type.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class BucketsByAccountDto : ObjectBase<BucketsByAccountDto>
    {
        public long BucketId { get; set; }
        public decimal AFactor { get; set; }
        public decimal BFactor { get; set; }
        public bool KFactor { get; set; }
        public decimal Value { get; set; }
    }
}
