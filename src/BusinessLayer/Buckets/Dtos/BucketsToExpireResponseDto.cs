/*
 * Names one customer's bucket and the decimal value due to expire, using plain long identifiers.
 */
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class BucketsToExpireResponseDto : ObjectBase<BucketsToExpireResponseDto>
    {
        public long BucketId { get; set; }

        public long CustomerId { get; set; }

        public decimal Value { get; set; }
    }
}
