/*
 * Supplies a bucket, its A and B factors with an integer K, a terminal and an account to a
 * multiplier calculation, and serves as the argument type of the calculated-multiplier delegate.
 */
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class GetCalculatedMultiplierRequestDto : ObjectBase<GetCalculatedMultiplierRequestDto>
    {
        public BucketId BucketId { get; set; }
        public decimal FactorA { get; set; }
        public decimal FactorB { get; set; }
        public int FactorK { get; set; }
        public int RerminalId { get; set; }
        public int TerminalId { get; set; }
        public long AccountId { get; set; }
    }
}
