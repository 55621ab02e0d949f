/*
 * Holds one bucket's identifier, name and expiry, with the expiration date kept as a string beside
 * the whole number of expiration days.
 */
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class BucketDataResponseDto : ObjectBase<BucketDataResponseDto>
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int ExpirationDays { get; set; }
        public string ExpirationDate { get; set; }
    }
}
