/*
 * Describes one prize category of a draw: a fixed amount, a percent and probability, id, credit
 * and prize types, position and a winner flag.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.CashDeskDraw;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class SinglePrizeCategoryDto : ObjectBase<SinglePrizeCategoryDto>
  {
    public Currency Fixed { get; set; }
    /// <summary>
    /// This is a plain decimal, separate from Fixed; no scale is applied here.
    /// </summary>
    public decimal Percent { get; set; }
    public decimal PercentProbability { get; set; }
    public int PrizeId { get; set; }
    public ACCOUNT_PROMO_CREDIT_TYPE CreditType { get; set; }
    public PrizeType PrizeType { get; set; }
    public int Position { get; set; }
    public bool IsWinnerType { get; set; }
  }
}
