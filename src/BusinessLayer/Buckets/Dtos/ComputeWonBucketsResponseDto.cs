using WELVOLIA.Common;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    /// <summary>
    /// Result of computing the won bucket, with the amount and whether a coupon must be issued.
    /// </summary>
    public class ComputeWonBucketsResponseDto : ObjectBase<ComputeWonBucketsResponseDto>
    {
        ///<summary>
        /// Importe canjeado en bucket ganancia
        ///</summary>
        public decimal WonBucket { get; set; }

        ///<summary>
        /// Indica si se debe extraer cupon bucket ganancia
        ///</summary>
        public bool BucketHaveToBeAwarded { get; set; }
    }
}
