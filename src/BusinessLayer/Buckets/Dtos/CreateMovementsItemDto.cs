using WELVOLIA.Common;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    /// <summary>
    /// One bucket line when creating movements, holding the won amount and the consumed amount for
    /// one account.
    /// </summary>
    public class CreateMovementsItemDto : ObjectBase<CreateMovementsItemDto>
    {
        ///<summary>
        /// Identificador del bucket 
        ///</summary>
        public BucketId BucketId { get; set; }

        ///<summary>
        /// Saldo ganado, aplicado al bucket
        ///</summary>
        public Currency WonValue { get; set; }

        ///<summary>
        /// Saldo consumido (añadido)
        ///</summary>
        public Currency SubAmount { get; set; }

        ///<summary>
        /// Identificador de la cuenta (virtual o física)
        ///</summary>
        public long AccountId { get; set; }

        ///<summary>
        /// Saldo inicial del bucket para la cuenta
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
