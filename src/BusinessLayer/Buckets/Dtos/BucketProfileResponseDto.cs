/*
 * Mirrors the profile request field for field, so one bucket's per-profile permissions and limits
 * come back in the same shape they are sent.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class BucketProfileResponseDto : ObjectBase<BucketProfileResponseDto>
    {
        public BucketId BucketId { get; set; }
        public string BucketName { get; set; }
        public BucketType BucketType { get; set; }
        public bool Enabled { get; set; }
        public long ProfileId { get; set; }
        /// <summary>
        /// The three permission flags are independent, and none implies another in this type.
        /// </summary>
        public bool PermissionAdd { get; set; }
        public bool PermissionSet { get; set; }
        public bool PermissionSubtract { get; set; }
        public decimal LimitByDay { get; set; }
        public decimal LimitByPlayer { get; set; }
    }
}
