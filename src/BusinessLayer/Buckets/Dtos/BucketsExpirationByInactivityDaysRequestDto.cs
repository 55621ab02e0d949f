/*
 * Bundles what expiring customer buckets needs: customer, bucket and value entries, a cashier
 * session, center and manual-study-period flags, and caller-supplied delegates for account checks,
 * operation inserts and account or cashier movements.
 */
using System.Collections.Generic;
using System.Data;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
    public class BucketsExpirationByInactivityDaysRequestDto : ObjectBase<BucketsExpirationByInactivityDaysRequestDto>
    {
        /// <summary>
        /// Each delegate runs against the IDbTransaction it is passed and is null unless the caller
        /// assigns it.
        /// </summary>
        public Func<long, IDbTransaction, bool> ExistsAccount { get; set; }
        public Func<InsertOperationRequestDto, IDbTransaction, long> InsertOperation { get; set; }
        public Func<CreateAccountMovementsRequestDto, int?, IDbTransaction, bool> CreateAccountMovementsUpdateReason { get; set; }
        public Func<CreateAccountMovementsRequestDto, CashierSessionInfoDto, IDbTransaction, bool> CreateAccountMovementsSessionInfo { get; set; }
        public Func<CreateAccountMovementsRequestDto, IDbTransaction, bool> CreateAccountMovementsWithoutSession { get; set; }
        public Func<CreateCashierMovementsRequestDto, CashierSessionInfoDto, IDbTransaction, bool> CreateCashierMovements { get; set; }
        public bool IsCenter { get; set; }
        public CashierSessionInfoDto CashierSessionInfo { get; set; }
        /// <summary>
        /// Each entry names a customer, a bucket and the value involved.
        /// </summary>
        public IList<CustomerBucketsToExpireRequestDto> CustomerBucketsToExpire { get; set; }
        public bool IsStudyPeriodManual { get; set; }
    }
}
