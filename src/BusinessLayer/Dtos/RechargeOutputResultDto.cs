/*
 * Describes a cash-desk draw result for a recharge: draw id and date, participation amount, bet
 * and winning numbers, winner flag, prize category, per-tax amounts and a cash-prize breakdown.
 */
using System;
using System.Collections.Generic;
using Bralavia.Buckets.Application.Services;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class RechargeOutputResultDto : ObjectBase<RechargeOutputResultDto>
  {
    public DateTime DateDraw { get; set; }
    public bool IsCashPrize { get; set; }
    public decimal ParticipationAmount { get; set; }

    /// <summary>
    /// There are three Ure and three Unr taxes. ReGross and ReAwarded pair with the Ure set, and
    /// NrGross and NrAwarded pair with the Unr set.
    /// </summary>
    public Currency UreTax3 { get; set; }
    public Currency UreTax2 { get; set; }
    public Currency UreTax1 { get; set; }
    public Currency UnrTax3 { get; set; }
    public Currency UnrTax1 { get; set; }
    public Currency NrGross { get; set; }
    public Currency UnrTax2 { get; set; }
    public Currency ReGross { get; set; }
    public Currency ReAwarded { get; set; }
    public SinglePrizeCategoryDto PrizeCategory { get; set; }
    public bool IsWinner { get; set; }
    public Currency NrAwarded { get; set; }
    public long DrawId { get; set; }
    /// <summary>
    /// Both lists are null until assigned, so check them before enumerating.
    /// </summary>
    public IList<int> BetNumbers { get; set; }
    public IList<int> WinningCombination { get; set; }
    /// <summary>
    /// This is null unless IsCashPrize results were filled in. Check it for null first.
    /// </summary>
    public OutCashPrizeModeDto CashPrizeMode { get; set; }
  }
}
