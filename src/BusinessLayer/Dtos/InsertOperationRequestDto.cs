/*
 * Holds the input to the InsertOperation functions on the payment requests: operation code,
 * account, cashier session, amount and promotion.
 */
using Bralavia.Buckets.Application.Services;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class InsertOperationRequestDto : ObjectBase<InsertOperationRequestDto>
  {
    public OperationCode OperationCode { get; set; }
    public long AccountId { get; set; }
    public long CashierSessionId { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// This is a plain long, so it reads 0 when no promotion is set.
    /// </summary>
    public long PromotionId { get; set; }
  }
}
