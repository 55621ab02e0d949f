/*
 * Holds one cashier movement record: operation, movement type, amount, account, card track data
 * and its cashier session, with no delegates attached.
 */
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class CreateMovementCashierDto : ObjectBase<CreateMovementCashierDto>
    {
        public long OperationId { get; set; }
        public CASHIER_MOVEMENT MovementType { get; set; }
        public decimal Amount { get; set; }
        public long AccountId { get; set; }
        public string CardTrackData { get; set; }
        /// <summary>
        /// Null unless the caller sets it.
        /// </summary>
        public CashierSessionInfoDto CashierSessionInfo { get; set; }
    }
}
