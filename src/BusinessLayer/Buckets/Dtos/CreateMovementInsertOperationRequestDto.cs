/*
 * Carries the fields for inserting an operation: code, account, cashier session, a second account
 * id, promotion, an amount and a non-redeemable amount as Currency values, operation data, and a
 * reason id with comment.
 */
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class CreateMovementInsertOperationRequestDto : ObjectBase<CreateMovementInsertOperationRequestDto>
    {
        public WELVOLIA.Common.OperationCode OperationCode { get; set; }
        public long AccountId { get; set; }
        public long CashierSessionId { get; set; }
        public long MbAccountId { get; set; }
        public long PromotionId { get; set; }
        public WELVOLIA.Common.Currency Amount { get; set; }
        public WELVOLIA.Common.Currency NonRedeemable { get; set; }
        public long OperationData { get; set; }
        public long AccountOperationReasonId { get; set; }
        public string AccountOperationComment { get; set; }
    }
}
