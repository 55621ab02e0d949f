/*
 * Matches the cancellation voucher request but adds card track data; the amount is again a Points
 * value tied to an account, operation and product.
 */
using WELVOLIA.Common;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class CreatePaymentVoucherRequestDto : ObjectBase<CreatePaymentVoucherRequestDto>
    {
        public long AccountId { get; set; }
        public Points Amount { get; set; }
        public long OperationId { get; set; }
        public string ProductName { get; set; }
        public string TrackData { get; set; }
    }
}
