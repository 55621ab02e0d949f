/*
 * Checks BucketsExpirationByInactivityDays against balances set up in the test's transaction.
 * Delegates on the request record every operation and movement the logic hands back for writing.
 * The constructor builds three expiring buckets and one without expiry, with balances that are
 * idle, recent, non-expiring or zero. Each test can then tell which balances expire and how,
 * depending on whether the study period is manual or automatic and whether the call runs at the
 * center or on the site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Enums;
using WELVOLIA.Common;
using Xunit;

namespace Bralavia.Buckets.Application.Tests
{
    /// <summary>
    /// Balances idle for longer than their bucket's expiration days expire.
    /// </summary>
    public class ExpiryTests : DatabaseTest
    {
        private readonly List<object> _written = new List<object>();

        public ExpiryTests(DatabaseFixture database) : base(database)
        {
            // Only the 40-day-old balances pass the 30 expiration days. Account 2's 10-day
            // balance, account 3's bucket 4 without expiry and account 4's zero balance are the
            // controls.
            var old = DateTime.Now.AddDays(-40);
            Bucket(1, expirationDays: 30);
            Bucket(2, expirationDays: 30);
            Bucket(3, expirationDays: 30);
            Bucket(4);
            Balance(1, 1, 10m, old);
            Balance(1, 2, 7m, old);
            Balance(1, 3, 5m, old);
            Balance(2, 1, 4m, DateTime.Now.AddDays(-10));
            Balance(3, 4, 9m, old);
            Balance(4, 1, 0m, old);
        }

        private BucketsExpirationByInactivityDaysRequestDto Request(bool manual, bool center, bool withSession = true)
        {
            // Operation ids count up from 501 within one request.
            long operations = 500;
            return new BucketsExpirationByInactivityDaysRequestDto
            {
                IsStudyPeriodManual = manual,
                IsCenter = center,
                CashierSessionInfo = withSession ? new CashierSessionInfoDto { CashierSessionId = 33 } : null,
                ExistsAccount = (account, tx) => true,
                InsertOperation = (operation, tx) => { _written.Add(operation); return ++operations; },
                CreateAccountMovementsSessionInfo = (movement, session, tx) => { _written.Add(movement); return true; },
                CreateAccountMovementsWithoutSession = (movement, tx) => { _written.Add(movement); return true; },
                CreateCashierMovements = (movement, session, tx) => { _written.Add(movement); return true; },
            };
        }

        [Fact]
        public void OnTheSiteIdleBalancesAreZeroedWithOneOperationPerAccount()
        {
            Assert.True(Logic.BucketsExpirationByInactivityDays(Request(manual: true, center: false), Transaction));

            // Bucket 2 keeps its 7 in the manual period, while the expired buckets 1 and 3 go to 0
            // and the controls are untouched.
            Assert.Equal((0m, 7m, 0m, 4m, 9m), (BalanceOf(1, 1).Value, BalanceOf(1, 2).Value, BalanceOf(1, 3).Value, BalanceOf(2, 1).Value, BalanceOf(3, 4).Value));
            // Account 4 has only a zero balance, so account 1 gets the only operation, on the
            // request's cashier session 33.
            var operation = Assert.Single(_written.OfType<InsertOperationRequestDto>());
            Assert.Equal((1L, 33L, OperationCode.BUCKETS_EXPIRED), (operation.AccountId, operation.CashierSessionId, operation.OperationCode));
            // Both expired buckets share operation 501, each moving its whole balance out to leave
            // 0.
            Assert.Equal(new[] { ((MovementType)1101, 501L, 10m, 0m), ((MovementType)1103, 501L, 5m, 0m) },
                         _written.OfType<CreateAccountMovementsRequestDto>().Select(m => (m.MovementType, m.OperationId, m.SubAmount, m.FinalBalance)));
            Assert.Equal(new[] { ((CASHIER_MOVEMENT)1101, 10m), ((CASHIER_MOVEMENT)1103, 5m) },
                         _written.OfType<CreateCashierMovementsRequestDto>().Select(m => (m.CashierMovement, m.Amount)));
            Assert.All(_written.OfType<CreateAccountMovementsRequestDto>(), m => Assert.Equal("The bucket has expired", m.Reason));
        }

        [Fact]
        public void TheAutomaticPeriodAlsoExpiresTheLevelPoints()
        {
            // The automatic period also takes bucket 2's 7, giving three cashier movements instead
            // of two.
            Assert.True(Logic.BucketsExpirationByInactivityDays(Request(manual: false, center: false), Transaction));

            Assert.Equal(0m, BalanceOf(1, 2));
            Assert.Equal(3, _written.OfType<CreateCashierMovementsRequestDto>().Count());
        }

        [Fact]
        public void AtTheCenterOnlyTheAccountMovementsAreWritten()
        {
            Assert.True(Logic.BucketsExpirationByInactivityDays(Request(manual: true, center: true, withSession: false), Transaction));

            // At the center the balance stays 10 and no operation or cashier movement is recorded;
            // the two account movements carry operation id 0.
            Assert.Equal(10m, BalanceOf(1, 1));
            Assert.Equal(new[] { (1L, 0L, 10m), (1L, 0L, 5m) },
                         _written.OfType<CreateAccountMovementsRequestDto>().Select(m => (m.AccountId, m.OperationId, m.SubAmount)));
            Assert.Equal(2, _written.Count);
        }

        [Fact]
        public void TheSiteNeedsACashierSession()
        {
            // On the site without a cashier session the call fails before changing any balance; a
            // null request fails too.
            Assert.False(Logic.BucketsExpirationByInactivityDays(Request(manual: true, center: false, withSession: false), Transaction));
            Assert.Equal(10m, BalanceOf(1, 1));
            Assert.False(Logic.BucketsExpirationByInactivityDays(null, Transaction));
        }
    }
}
