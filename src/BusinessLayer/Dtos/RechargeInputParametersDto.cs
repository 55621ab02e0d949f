/*
 * Holds the inputs of a recharge: account and level, card payment and price, voucher options,
 * flags for chips, promotion-only and no-money cases, terminal and play session, draw
 * configuration, and cashier and transfer switches.
 */
using WELVOLIA.Common;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class RechargeInputParametersDto: ObjectBase<RechargeInputParametersDto>
  {
    public long AccountId { get; set; }
    public int AccountLevel { get; set; }
    public bool CardPaid { get; set; }
    /// <summary>
    /// Starts as true, so a caller must set it to false explicitly to turn it off.
    /// </summary>
    public bool GenerateVouchers { get; set; } = true;
    public Currency CardPrice { get; set; }
    /// <summary>
    /// This is a text flag that defaults to "No" rather than null, so readers compare strings, not
    /// a bool.
    /// </summary>
    public string WebGameTablet { get; set; } = "No";

    public string ExternalTrackData { get; set; }
    /// <summary>
    /// This is null unless assigned; the array length is not fixed here.
    /// </summary>
    public string[] VoucherAccountInfo { get; set; }

    public bool NoMoney { get; set; }
    public bool IsChipsOperation { get; set; }
    public bool ChipSaleRegister { get; set; }
    public bool OnlyPromotion { get; set; }
    public TerminalTypes TerminalType { get; set; }
    public ENUM_DRAW_CONFIGURATION CashDeskDraw { get; set; }
    public int TerminalId { get; set; }
    public long PlaySessionId { get; set; }
    public bool RelatedDeviceDraw { get; set; }
    public bool IsCashier { get; set; }
    public bool RedeemAndTransfer { get; set; }
  }
}
