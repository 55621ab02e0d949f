/*
 * Reports a bucket's display name, whether it is enabled and its bucket type, but carries no
 * identifier of its own.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class BucketInfoResponseDto : ObjectBase<BucketInfoResponseDto>
    {
        public string BucketName { get; set; }
        public bool BucketEnabled { get; set; }
        public BucketType BucketType { get; set; }
    }
}
