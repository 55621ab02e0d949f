/*
 * Identifies the account, operation and product for a cancellation voucher, with the amount
 * expressed in Points rather than as a decimal.
 */
using WELVOLIA.Common;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class CreatePaymentCancellationVoucherRequestDto : ObjectBase<CreatePaymentCancellationVoucherRequestDto>
    {
        public long AccountId { get; set; }
        public Points Amount { get; set; }
        public long OperationId { get; set; }
        public string ProductName { get; set; }
    }
}
