using System;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    ///<summary>
    ///  Data Transfer Object
    ///  Bralavia.Buckets.Application.BusinessLayer.Buckets
    ///  IsBucketLimitExceededRequestDto
    ///  
    ///  Petición para comprobar si se excede el límite de un bucket.
    ///  
    ///  Fecha de creación
    ///  29-SEP-2023
    ///</summary>
    public class IsBucketLimitExceededRequestDto : ObjectBase<IsBucketLimitExceededRequestDto>
    {
        /// <summary>
        /// Request to check whether granting AmountToGrant would exceed the bucket limits of a
        /// profile.
        /// </summary>
        public BucketId BucketId { get; set; }

        public long ProfileId { get; set; }

        public long AccountId { get; set; }

        public long UserId { get; set; }

        public decimal AmountToGrant { get; set; }
    }
}
