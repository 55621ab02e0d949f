/*
 * Collects what cancelling a points payment needs: account, amount, product name, card points,
 * cashier session and a movements request. It also carries two functions set by the caller, each
 * called with its own request and an IDbTransaction.
 */
using System.Data;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class CancelPaymentWithPointsRequestDto : ObjectBase<CancelPaymentWithPointsRequestDto>
  {
    public long AccountId { get; set; }
    public decimal Amount { get; set; }
    public string ProductName { get; set; }
    public CardDataDto CardData { get; set; }
    public CashierSessionInfoDto CashierSessionInfo { get; set; }

    //Delegates
    public Func<InsertOperationRequestDto, IDbTransaction, long> InsertOperation { get; set; }
    /// <summary>
    /// Takes the cancellation voucher request and the same kind of transaction and returns a bool.
    /// </summary>
    public Func<CreatePaymentCancellationVoucherRequestDto, IDbTransaction, bool> CreatePaymentCancellationVoucher { get; set; }
    
    public CreateMovementsRequestDto CreateMovementsRequest{ get; set; }
  }
}
