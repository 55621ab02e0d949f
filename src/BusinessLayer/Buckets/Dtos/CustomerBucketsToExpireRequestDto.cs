/*
 * One entry of an expiration request: which customer, which bucket as a plain long, and the
 * decimal value.
 */
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class CustomerBucketsToExpireRequestDto : ObjectBase<CustomerBucketsToExpireRequestDto>
    {
        public long CustomerId { get; set; }

        public long BucketId { get; set; }

        public decimal Value { get; set; }
    }
}
