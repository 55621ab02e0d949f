/*
 * Reports the outcome of a recharge: balances before and after, vouchers, sales-limit state, error
 * code and message, the created operation and promotion ids, cover-coupon data and the draw
 * configuration used.
 */
using System.Collections;
using WELVOLIA.Common.MultiPromos;
using WELVOLIA.Common;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class RechargeOutputParametersDto : ObjectBase<RechargeOutputParametersDto>
  {
    public AccountBalance InitialBalance { get; set; }

    public AccountBalance FinalBalance { get; set; }

    /// <summary>
    /// This is an untyped ArrayList, so readers must cast each element.
    /// </summary>
    public ArrayList VoucherList { get; set; }

    public bool SalesLimitReached { get; set; }

    public Currency RemainingSalesLimit { get; set; }

    /// <summary>
    /// Read ErrorMessage alongside this, since both describe a failure.
    /// </summary>
    public RECHARGE_ERROR_CODE ErrorCode { get; set; }

    public long AccountPromotionId { get; set; }
    public long OperationId { get; set; }

    //PROMO COVER COUPON
    public long CoverCouponAccountPromotionId { get; set; }
    /// <summary>
    /// This pairs with CoverCouponAccountPromotionId above; both belong to the same coupon.
    /// </summary>
    public Currency CoverCouponAmount { get; set; }

    public string ErrorMessage { get; set; }
    public ENUM_DRAW_CONFIGURATION CashDeskDraw { get; set; }
  }
}
