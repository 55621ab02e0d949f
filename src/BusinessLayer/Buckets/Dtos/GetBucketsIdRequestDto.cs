/*
 * Two flags filter a bucket id lookup: keep only enabled buckets, and include the subset level.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class GetBucketsIdRequestDto : ObjectBase<GetBucketsIdRequestDto>
    {
        public bool OnlyEnabledBuckets { get; set; }
        public bool IncludeBucketSubsetLevel { get; set; }
    }
}
