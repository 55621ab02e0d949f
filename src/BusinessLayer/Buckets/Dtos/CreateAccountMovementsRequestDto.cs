/*
 * Describes one account movement by type, operation, initial and final balances, added and
 * subtracted amounts, and reason, alongside four delegates that each persist such a movement under
 * an IDbTransaction, differing in whether they also take a reason code, terminal details, a
 * cashier session or none.
 */
using System.Data;
using WELVOLIA.Common;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class CreateAccountMovementsRequestDto : ObjectBase<CreateAccountMovementsRequestDto>
    {
        public MovementType MovementType { get; set; }
        public long OperationId { get; set; }
        /// <summary>
        /// Balances are stored as given; nothing here checks that FinalBalance equals InitBalance
        /// plus AddAmount minus SubAmount.
        /// </summary>
        public decimal InitBalance { get; set; }
        public decimal AddAmount { get; set; }
        public decimal SubAmount { get; set; }
        public decimal FinalBalance { get; set; }
        public long AccountId { get; set; }
        public string Reason { get; set; }

        public Func<CreateAccountMovementsRequestDto, int?, IDbTransaction, bool> CreateAccountMovementsUpdateReason { get; set; }
        public Func<CreateAccountMovementsRequestDto, int?, int, string, IDbTransaction, bool> CreateAccountMovementsTerminal { get; set; }
        public Func<CreateAccountMovementsRequestDto, CashierSessionInfoDto, IDbTransaction, bool> CreateAccountMovementsSessionInfo { get; set; }
        public Func<CreateAccountMovementsRequestDto, IDbTransaction, bool> CreateAccountMovementsWithoutSession { get; set; }
    }
}
