using WELVOLIA.Common;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    /// <summary>
    /// One bucket entry in a batch update, holding the won value and the starting balance for one
    /// account.
    /// </summary>
    public class BucketItemDto : ObjectBase<BucketItemDto>
    {
        ///<summary>
        /// Identificador del bucket calculado 
        ///</summary>
        public BucketId BucketId { get; set; }

        ///<summary>
        /// Valor del bucket calculado
        ///</summary>
        public Currency WonValue { get; set; }

        ///<summary>
        /// Identificador de la cuenta (virtual o física)
        ///</summary>
        public long AccountId { get; set; }

        ///<summary>
        /// Saldo inicial del bucket (todavía no reflejado en DB)
        ///</summary>
        public decimal InitialBalance { get; set; }

        ///<summary>
        /// Nombre del terminal (sólo GP)
        ///</summary>
        public string TerminalName { get; set; }

        ///<summary>
        /// Identificador de la sesión de Play de puestos PPS
        ///</summary>
        public long? PpsSessionId { get; set; }

        ///<summary>
        /// Identificador del terminal de Play de puestos PPS
        ///</summary>
        public long PpsTerminalId { get; set; }
    }
}
