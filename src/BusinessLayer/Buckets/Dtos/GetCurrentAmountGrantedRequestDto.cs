/*
 * Scopes a granted-amount query to one bucket, account and user; the answer comes back as day and
 * player totals.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class GetCurrentAmountGrantedRequestDto : ObjectBase<GetCurrentAmountGrantedRequestDto>
    {
        public BucketId BucketId { get; set; }
        public long AccountId { get; set; }
        public long UserId { get; set; }
    }
}
