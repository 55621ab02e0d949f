using System.Collections.Generic;
using System.Data;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    /// <summary>
    /// Request to create movements for several buckets under one operation, with both account and
    /// cashier movement types.
    /// </summary>
    public class CreateMovementsRequestDto : ObjectBase<CreateMovementsRequestDto>
    {
        ///<summary>
        /// Identificador de la operación
        ///</summary>
        public OperationCode OperationCode { get; set; }

        ///<summary>
        /// Tipo de movimiento de cuenta
        ///</summary>
        public MovementType AccountMovementType { get; set; }

        ///<summary>
        /// Tipo de movimiento de cajero
        ///</summary>
        public CASHIER_MOVEMENT CashierMovementType { get; set; }

        ///<summary>
        /// Buckets
        ///</summary>
        public IList<CreateMovementsItemDto> Items { get; set; }

        ///<summary>
        /// Caje y Sesión
        ///</summary>
        public CashierSessionInfoDto CashierSessionInfo { get; set; }

        ///<summary>
        /// Delegados
        ///</summary>
        public Func<CreateMovementInsertOperationRequestDto, IDbTransaction, ResponseDto<long>> InsertOperation { get; set; }
        /// <summary>
        /// Writes one account movement inside the transaction passed in.
        /// </summary>
        public Func<CreateMovementAccountDto, IDbTransaction, bool> CreateMovementAccount { get; set; }
        /// <summary>
        /// Writes one cashier movement inside the transaction passed in.
        /// </summary>
        public Func<CreateMovementCashierDto, IDbTransaction, bool> CreateMovementCashier { get; set; }
    }
}
