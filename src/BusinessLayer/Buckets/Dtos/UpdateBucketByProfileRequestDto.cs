/*
 * Sends a profile id with the list of per-bucket settings to apply, and each item also carries its
 * own ProfileId.
 */
using System.Collections.Generic;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class UpdateBucketByProfileRequestDto : ObjectBase<UpdateBucketByProfileRequestDto>
    {
        public IList<BucketProfileRequestDto> ListBucketProfile { get; set; }
        public long ProfileId { get; set; }
    }
}
