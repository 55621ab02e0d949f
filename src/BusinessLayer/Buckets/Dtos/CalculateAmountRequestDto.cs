/*
 * Gathers the inputs for one bucket's amount: coin-in, A and B parameters, an integer K,
 * theoretical payout, a terminal multiplier and a separate multiplier, plus session, terminal,
 * account level and bucket identity.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class CalculateAmountRequestDto : ObjectBase<CalculateAmountRequestDto>
    {
        public decimal CoinIn { get; set; }
        public decimal ParamA { get; set; }
        public decimal ParamB { get; set; }
        public int ParamK { get; set; }
        public decimal TheoreticalPayout { get; set; }
        public decimal TerminalPvPointsMultiplier { get; set; }
        public long PlaySessionId { get; set; }
        public BucketId BucketId { get; set; }
        public int AccountLevel { get; set; }
        public int TerminalId { get; set; }
        public decimal Multiplier { get; set; }
    }
}
