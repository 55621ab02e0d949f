/*
 * Splits a cash prize into gross and net amounts, three tax parameter sets, a service charge, the
 * awarded amount and a winner flag.
 */
using Bralavia.Buckets.Application.Services;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class OutCashPrizeModeDto : ObjectBase<OutCashPrizeModeDto>
  {
    public decimal GrossPrize { get; set; }
    public decimal NetPrize { get; set; }
    /// <summary>
    /// The tax slots are null until assigned, so check each one before reading TaxEnabled.
    /// </summary>
    public TaxParameterDto Tax1 { get; set; }
    public TaxParameterDto Tax2 { get; set; }
    public TaxParameterDto Tax3 { get; set; }
    public decimal ServiceCharge { get; set; }
    public decimal Awarded { get; set; }
    public bool Winner { get; set; }
  }
}
