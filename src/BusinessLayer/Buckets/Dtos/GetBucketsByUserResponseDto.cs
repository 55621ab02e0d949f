/*
 * Describes one bucket held by a user by name, type and identifier, giving its value both as a
 * decimal and as a preformatted string.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class GetBucketsByUserResponseDto : ObjectBase<GetBucketsByUserResponseDto>
    {
        public string Name { get; set; }

        public decimal Value { get; set; }

        public BucketId BucketId { get; set; }

        public string StrValue { get; set; }

        public BucketType BucketType { get; set; }
    }
}
