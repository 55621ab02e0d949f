/*
 * Supplies one account's play session figures, including coin-in, theoretical payout, terminal
 * multiplier and currency, with the session's per-bucket factors and values, for computing bucket
 * amounts.
 */
using System.Collections.Generic;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class CalculateAccountBucketsRequestDto : ObjectBase<CalculateAccountBucketsRequestDto>
    {
        public long AccountId { get; set; }
        public long PlaySessionId { get; set; }
        public decimal CoinIn { get; set; }
        public decimal TheoricPayout { get; set; }
        public IList<BucketsByAccountDto> SessionBuckets { get; set; }
        public decimal TerminalPvPointsMultiplier { get; set; }
        public string TerminalCurrencyCode { get; set; }
        public int TerminalId { get; set; }
        /// <summary>
        /// Kept apart from CoinIn, so the raw amount and the amount converted to national currency
        /// travel together.
        /// </summary>
        public decimal CoinInNationalCurrency { get; set; }
    }
}
