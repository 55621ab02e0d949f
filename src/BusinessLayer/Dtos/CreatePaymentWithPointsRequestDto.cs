/*
 * Collects what a points payment needs: account, amount, product name, card points, cashier
 * session, track data and a movements request. The caller also supplies two functions, each called
 * with its request and an IDbTransaction.
 */
using System.Data;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class CreatePaymentWithPointsRequestDto : ObjectBase<CreatePaymentWithPointsRequestDto>
  {
    public long AccountId { get; set; }
    public decimal Amount { get; set; }
    public string ProductName { get; set; }
    public CardDataDto CardData { get; set; }
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
    public string TrackData { get; set; }

    //Delegates
    public Func<InsertOperationRequestDto, IDbTransaction, long> InsertOperation { get; set; }
    /// <summary>
    /// Returns a bool for voucher creation and has the same request-plus-transaction shape as
    /// InsertOperation.
    /// </summary>
    public Func<CreatePaymentVoucherRequestDto, IDbTransaction, bool> CreatePaymentVoucher { get; set; }

    public CreateMovementsRequestDto CreateMovementsRequest { get; set; }
  }
}
