/*
 * Returns the bucket items from a batch update; Items is null unless the producer sets it.
 */
using System.Collections.Generic;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class BatchUpdateBucketsResponseDto : ObjectBase<BatchUpdateBucketsResponseDto>
    {
        public IList<BucketItemDto> Items { get; set; }
    }
}
