using System.Collections.Generic;
using System.Data;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    ///<summary>
    ///  Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
    ///  
    ///  #description
    ///  Petición para obtener el multiplicador in session de un cliente.
    ///  
    ///  Fecha de creación
    ///  #date 13-SEP-2023
    ///</summary>
    public class GetInSessionMultiplierRequestDto : ObjectBase<GetInSessionMultiplierRequestDto>
    {
        /// <summary>
        /// Request for an account's in-session multiplier, computed through the supplied delegate.
        /// </summary>
        public bool IsAnonymousOrVirtual { get; set; }
        public Func<GetCalculatedMultiplierRequestDto, IDbTransaction, decimal> GetCalculatedMultiplier { get; set; }
        public long AccountId { get; set; }
        public int TerminalId { get; set; }
        /// <summary>
        /// Initialised to an empty list so it is not null when the caller sets no buckets.
        /// </summary>
        public IList<BucketDto> Buckets { get; set; } = new List<BucketDto>();
    }
}
