/*
 * Pairs a bucket identifier with its decimal A and B factors and a K factor held as a bool.
 */
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class BucketDto : ObjectBase<BucketDto>
    {
        public BucketId BucketId { get; set; }
        public decimal FactorA { get; set; }
        public decimal FactorB { get; set; }
        public bool FactorK { get; set; }
    }
}
