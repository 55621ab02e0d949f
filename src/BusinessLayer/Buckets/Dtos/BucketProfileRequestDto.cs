/*
 * Describes one bucket's settings within a profile: identity, type and enabled flag, separate add,
 * set and subtract permissions, and decimal limits per day and per player.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class BucketProfileRequestDto : ObjectBase<BucketProfileRequestDto>
    {
        public BucketId BucketId { get; set; }
        public string BucketName { get; set; }
        public BucketType BucketType { get; set; }
        public bool Enabled { get; set; }
        public long ProfileId { get; set; }
        public bool PermissionAdd { get; set; }
        public bool PermissionSet { get; set; }
        public bool PermissionSubtract { get; set; }
        /// <summary>
        /// Both limits are plain decimals, and nothing in this type checks their range.
        /// </summary>
        public decimal LimitByDay { get; set; }
        public decimal LimitByPlayer { get; set; }
    }
}
