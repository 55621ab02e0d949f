/*
 * Pairs the limit check's boolean result with a message string, which is null if never assigned.
 */
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class IsBucketLimitExceededResponseDto : ObjectBase<IsBucketLimitExceededResponseDto>
    {
        public string Message { get; set; }

        public bool IsBucketLimitExceeded { get; set; }
    }
}
