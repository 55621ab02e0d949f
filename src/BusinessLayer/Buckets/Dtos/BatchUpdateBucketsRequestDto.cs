using System;
using System.Collections.Generic;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    /// <summary>
    /// Request for a batch recalculation of bucket values; when CalculationType is not set it stays
    /// ByProviderAndDenomination, so callers that omit it get that mode.
    /// </summary>
    public class BatchUpdateBucketsRequestDto : ObjectBase<BatchUpdateBucketsRequestDto>
    {
        ///<summary>
        /// Indica el modo de los buckets
        ///</summary>
        public BucketCalculationType CalculationType { get; set; } = BucketCalculationType.ByProviderAndDenomination;

        ///<summary>
        /// Lista de buckets a los que se le aplicará el cálculo de valor
        ///</summary>
        public IList<BucketItemDto> Items { get; set; }

        ///<summary>
        /// Fecha de apertura del día de juego actual
        ///</summary>
        public DateTime TodayOpening { get; set; }
    }
}
