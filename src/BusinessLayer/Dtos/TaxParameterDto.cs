/*
 * Holds one tax computation for a prize: tax name, validation and operation ids, percentage,
 * threshold, base, gross and rounded amounts, net result, cashier and date.
 */
using System;
using Bralavia.Buckets.Application.Services;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class TaxParameterDto : ObjectBase<TaxParameterDto>
  {
    public string TaxName { get; set; }

    public long ValidationNumber { get; set; }

    public long OperationId { get; set; }

    public Currency TaxAmountB { get; set; }

    public Currency TaxAmountApplied { get; set; }

    public Currency PrizeThreshold { get; set; }

    public Percentage TaxPct { get; set; }

    public Currency NetAmount { get; set; }

    public Currency TaxAmount { get; set; }

    public CashierSessionInfoDto Cashier { get; set; }

    public DateTime Date { get; set; }

    /// <summary>
    /// Computed on every read, never stored. For example, a TaxPct equal to Percentage.Zero gives
    /// false, and any other percentage gives true.
    /// </summary>
    public bool TaxEnabled => TaxPct != Percentage.Zero;

    public Currency TaxAmountRounded { get; set; }

    public Currency BaseTaxAmountRounded { get; set; }

    public Currency TaxBase { get; set; }
  }
}
