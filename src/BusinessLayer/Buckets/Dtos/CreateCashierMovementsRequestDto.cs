/*
 * Describes one cashier movement by type, operation, amount, account, card track data and reason,
 * and carries the delegate that records it given a cashier session and transaction.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class CreateCashierMovementsRequestDto : ObjectBase<CreateCashierMovementsRequestDto>
    {
        public CASHIER_MOVEMENT CashierMovement { get; set; }
        public long OperationId { get; set; }
        public decimal Amount { get; set; }
        public long AccountId { get; set; }
        public string TrackData { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// Null unless assigned, and invoking a null delegate throws.
        /// </summary>
        public Func<CreateCashierMovementsRequestDto, CashierSessionInfoDto, IDbTransaction, bool> CreateCashierMovements { get; set; }
    }
}
