/*
 * Holds the fields of an account movement record: operation, account, type, balances and amounts,
 * terminal, play session, reasons, before and after data, optional update-reason and movement-type
 * codes, and the cashier session.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class CreateMovementAccountDto : ObjectBase<CreateMovementAccountDto>
    {
        public long OperationId { get; set; }
        public long AccountId { get; set; }
        public MovementType Type { get; set; }
        public decimal InitialBalance { get; set; }
        public decimal SubAmount { get; set; }
        public decimal AddAmount { get; set; }
        public decimal FinalBalance { get; set; }
        public string Details { get; set; }
        public long TerminalId { get; set; }
        public string TerminalName { get; set; }
        public string Reasons { get; set; }
        public long PlaySessionId { get; set; }
        /// <summary>
        /// Nullable, so an unset code stays null, which is distinct from zero.
        /// </summary>
        public int? BucketsUpdateReason { get; set; }
        /// <summary>
        /// DataBefore and DataAfter are free strings, and this type enforces no format on them.
        /// </summary>
        public string DataBefore { get; set; }
        public string DataAfter { get; set; }
        public int? MovementTypeId { get; set; }
        public CashierSessionInfoDto CashierSessionInfo { get; set; }
    }
}
