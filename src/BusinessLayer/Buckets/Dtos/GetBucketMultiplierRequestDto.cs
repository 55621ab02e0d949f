using System;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    ///<summary>
    ///  Data Transfer Object
    ///  Bralavia.Buckets.Application.BusinessLayer.Buckets
    ///  GetBucketMultiplierRequestDto
    ///  
    ///  Petición para obtener el multiplicador de un bucket.
    ///  
    ///  Fecha de creación
    ///  19-SEP-2023
    ///</summary>
    public class GetBucketMultiplierRequestDto : ObjectBase<GetBucketMultiplierRequestDto>
    {
        /// <summary>
        /// Selects the multiplier by terminal, bucket and player level.
        /// </summary>
        public int TerminalId { get; set; }
        public BucketId BucketId { get; set; }
        public int LevelId { get; set; }
    }
}
