/*
 * Exercises the business logic obtained from BucketsController without a database. Each job is
 * either pure computation or handed to delegates on the request DTOs. The tests supply those
 * delegates, record what the logic passes them and return chosen results, so success and failure
 * can be steered from outside. Null is passed as the transaction throughout. The shared TestLogger
 * collects the trace and error lines the logic writes, so tests can check both entry tracing and
 * logged failures.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bralavia.Buckets.Application.BusinessLayer.Buckets;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using WELVOLIA.Common;
using Xunit;

namespace Bralavia.Buckets.Application.Tests
{
    /// <summary>
    /// Jobs that need no database, through the controller as a calling program uses it.
    /// </summary>
    public class BusinessLogicTests
    {
        private readonly TestLogger _logger = new TestLogger();

        /// <summary>
        /// Each read builds a fresh controller, so every call in a test uses a new logic instance,
        /// all writing to the same logger.
        /// </summary>
        private IBucketsBusinessLogic Logic => new BucketsController(_logger).BucketsBusinessLogic;

        [Fact]
        public void ContainerHandsOutTheBusinessLogicWritingToTheCallersLogger()
        {
            var controller = new BucketsController(_logger);

            Assert.IsType<BucketsBusinessLogic>(controller.BucketsBusinessLogic);
            // Each read of the property returns a different instance, so no state carries over
            // between calls made through it.
            Assert.NotSame(controller.BucketsBusinessLogic, controller.BucketsBusinessLogic);

            controller.BucketsBusinessLogic.GetBucketUnits(BucketType.Points);
            // Entry into a method is traced on the caller's logger with the class and method name.
            Assert.Contains(_logger.Lines, line => line.StartsWith("TRACE Enter BucketsBusinessLogic.GetBucketUnits"));
        }

        [Fact]
        public void UnitsAndValuesFollowTheBucketType()
        {
            Assert.Equal(BucketUnits.Units, Logic.GetBucketUnits(BucketType.Points));
            Assert.Equal(BucketUnits.Currency, Logic.GetBucketUnits(BucketType.Credit));
            // Points are shown as whole units and truncated, so 12.9 becomes 12. Credit goes
            // through Currency, and 12.349 matches the Currency text of 12.34, not of 12.35.
            Assert.Equal("12", Logic.SetCurrencyValue(12.9m, BucketType.Points));
            Assert.Equal(((Currency)12.34m).ToString(), Logic.SetCurrencyValue(12.349m, BucketType.Credit));
        }

        [Fact]
        public void AuditTextShowsPermissionsAndLimitsInTheBucketsUnits()
        {
            var profile = new BucketProfileResponseDto
            {
                BucketType = BucketType.Credit,
                PermissionAdd = true,
                LimitByDay = 50m,
                LimitByPlayer = 0m,
            };
            // Permissions not set read No, a limit of 0 reads Unlimited, and a nonzero limit is
            // formatted in the bucket's units, here Currency for credit.
            Assert.Equal($"Add: Yes, Set: No, Subtract: No, Day limit: {(Currency)50m}, Player limit: Unlimited",
                         Logic.AuditBucketProfile(profile));

            profile.BucketType = BucketType.Points;
            profile.LimitByDay = 0m;
            profile.LimitByPlayer = 120.7m;
            // For points the player limit is truncated like SetCurrencyValue, 120.7 becoming 120.
            Assert.Equal("Add: Yes, Set: No, Subtract: No, Day limit: Unlimited, Player limit: 120",
                         Logic.AuditBucketProfile(profile));
        }

        [Fact]
        public void DeviceVisibilityBitsAreReadAndSet()
        {
            Assert.True(Logic.ReadDeviceVisibility(0b1010, (BucketVisibility)0b1000));
            // Every bit of the flag must be set. 0b1010 has 0b0010 but not 0b0100, so 0b0110 reads
            // false.
            Assert.False(Logic.ReadDeviceVisibility(0b1010, (BucketVisibility)0b0110));
            // The highest bit of the 32-bit range is matched like the low ones.
            Assert.True(Logic.ReadDeviceVisibility(0xFFFFFFF8, (BucketVisibility)0x80000000));

            // Turning flag 1 on from 0 gives 0xFFFFFFF9, which is 0xFFFFFFF8 with bit 0 added.
            // Turning off flag 2, already clear in 0b0101, leaves the value unchanged.
            Assert.Equal(0xFFFFFFF9UL, Logic.SetDeviceVisibility(0, (BucketVisibility)1, true));
            Assert.Equal(0b0101UL, Logic.SetDeviceVisibility(0b0101, (BucketVisibility)2, false));
        }

        [Fact]
        public void InSessionMultiplierSumsTheCallersMultipliersExceptForAnonymousAccounts()
        {
            // Records each request the logic makes to the caller's multiplier delegate.
            var asked = new List<GetCalculatedMultiplierRequestDto>();
            var request = new GetInSessionMultiplierRequestDto
            {
                AccountId = 77,
                TerminalId = 5,
                Buckets = new List<BucketDto>
                {
                    new BucketDto { BucketId = BucketId.Points, FactorA = 2m, FactorK = true },
                    new BucketDto { BucketId = BucketId.CreditNr, FactorA = 3m },
                },
                GetCalculatedMultiplier = (dto, tx) => { asked.Add(dto); return dto.FactorA * 1.5m; },
            };

            // The delegate returns 1.5 times FactorA, so the two buckets give 3 and 4.5, summed to
            // 7.5.
            Assert.Equal(7.5m, (decimal)Logic.GetInSessionMultiplier(request, null));
            Assert.All(asked, dto => Assert.Equal((77L, 5), (dto.AccountId, dto.TerminalId)));
            // The account and terminal are copied into every request, and the FactorK flag arrives
            // as 1 for true and 0 for false, in bucket order.
            Assert.Equal(new[] { 1, 0 }, asked.Select(dto => dto.FactorK));

            request.IsAnonymousOrVirtual = true;
            // For an anonymous or virtual account the result is 0.
            Assert.Equal(0m, (decimal)Logic.GetInSessionMultiplier(request, null));
        }

        [Fact]
        public void AccountAndCashierMovementsGoToTheCallersWriters()
        {
            // Each delegate appends a tag with the values it received, so the order of calls and
            // their arguments are checked together.
            var calls = new List<string>();
            var session = new CashierSessionInfoDto { CashierSessionId = 4 };
            var request = new CreateAccountMovementsRequestDto
            {
                AccountId = 9,
                CreateAccountMovementsWithoutSession = (dto, tx) => { calls.Add($"plain {dto.AccountId}"); return true; },
                CreateAccountMovementsUpdateReason = (dto, reason, tx) => { calls.Add($"reason {reason}"); return true; },
                CreateAccountMovementsSessionInfo = (dto, info, tx) => { calls.Add($"session {info.CashierSessionId}"); return true; },
                CreateAccountMovementsTerminal = (dto, reason, terminal, name, tx) => { calls.Add($"terminal {reason} {terminal} {name}"); return false; },
            };

            // Each overload uses its own delegate: plain, with a reason, with a cashier session,
            // or with reason, terminal id and terminal name. Its result is that delegate's return
            // value, so the terminal overload gives false.
            Assert.True(Logic.CreateAccountMovements(request, null));
            Assert.True(Logic.CreateAccountMovements(request, 3, null));
            Assert.True(Logic.CreateAccountMovements(request, session, null));
            Assert.False(Logic.CreateAccountMovements(request, 3, 12, "T12", null));
            Assert.True(Logic.CreateCashierMovements(new CreateCashierMovementsRequestDto
            {
                CreateCashierMovements = (dto, info, tx) => { calls.Add($"cashier {dto.Amount} {info.CashierSessionId}"); return true; },
                Amount = 5m,
            }, session, null));
            Assert.Equal(new[] { "plain 9", "reason 3", "session 4", "terminal 3 12 T12", "cashier 5 4" }, calls);

            request.CreateAccountMovementsWithoutSession = (dto, tx) => throw new System.InvalidOperationException("writer failed");
            // An exception from a writer is caught, turned into false and logged with its message.
            Assert.False(Logic.CreateAccountMovements(request, null));
            Assert.Contains(_logger.Lines, line => line.Contains("writer failed"));
        }

        /// <summary>
        /// Builds a payment request whose writers append every DTO to written. Operation ids count
        /// up from 101, and accountWriterFails makes the account writer return false.
        /// </summary>
        private static CreateMovementsRequestDto MovementsRequest(List<object> written, bool accountWriterFails = false)
        {
            long nextOperation = 100;
            return new CreateMovementsRequestDto
            {
                OperationCode = OperationCode.BUCKETS_PAYMENT,
                AccountMovementType = MovementType.PaymentTicketCash,
                CashierMovementType = CASHIER_MOVEMENT.BUCKETS_PAYMENT,
                Items = new List<CreateMovementsItemDto>
                {
                    new CreateMovementsItemDto { BucketId = BucketId.Points, AccountId = 9, InitialBalance = 10m, WonValue = 4m, SubAmount = 1m },
                    new CreateMovementsItemDto { BucketId = BucketId.RankingLevelPointsGenerated, AccountId = 9, WonValue = 8m },
                    new CreateMovementsItemDto { BucketId = BucketId.CreditRe, AccountId = 9, InitialBalance = 5m, WonValue = 2m },
                },
                InsertOperation = (dto, tx) => { written.Add(dto); return new ResponseDto<long> { Success = true, DataOut = ++nextOperation }; },
                CreateMovementAccount = (dto, tx) => { written.Add(dto); return !accountWriterFails; },
                CreateMovementCashier = (dto, tx) => { written.Add(dto); return true; },
            };
        }

        [Fact]
        public void MovementsAreWrittenForEachWonBucketButTheLevelPoints()
        {
            var written = new List<object>();
            // Only two of the three items are written, the generated level points being skipped,
            // and each gets its own operation, 101 and 102.
            Assert.True(Logic.CreateMovements(MovementsRequest(written), null));

            Assert.Equal(2, written.OfType<CreateMovementInsertOperationRequestDto>().Count());
            var accounts = written.OfType<CreateMovementAccountDto>().ToList();
            Assert.Equal(new[] { 101L, 102L }, accounts.Select(a => a.OperationId));
            Assert.Equal(new[] { (MovementType)1501, (MovementType)1504 }, accounts.Select(a => a.Type));
            // Final balances are InitialBalance plus WonValue minus SubAmount: 10 + 4 - 1 = 13 and
            // 5 + 2 = 7.
            Assert.Equal(new[] { 13m, 7m }, accounts.Select(a => a.FinalBalance));
            var cashier = written.OfType<CreateMovementCashierDto>().ToList();
            Assert.Equal(new[] { (CASHIER_MOVEMENT)1201, (CASHIER_MOVEMENT)1204 }, cashier.Select(c => c.MovementType));
            // The cashier amounts 5 and 2 equal each item's WonValue plus SubAmount.
            Assert.Equal(new[] { 5m, 2m }, cashier.Select(c => c.Amount));

            written.Clear();
            // Given an operation id, no operation is inserted and every account movement uses it,
            // leaving two account and two cashier writes.
            Assert.True(Logic.CreateMovements(MovementsRequest(written), 55, null));
            Assert.Empty(written.OfType<CreateMovementInsertOperationRequestDto>());
            Assert.All(written.OfType<CreateMovementAccountDto>(), a => Assert.Equal(55L, a.OperationId));
            Assert.Equal(4, written.Count);
        }

        [Fact]
        public void AFailingMovementWriterStopsTheRest()
        {
            var written = new List<object>();
            // Without an operation id, the first item's operation insert and its failed account
            // write are the only two writes; the remaining items are not attempted.
            Assert.False(Logic.CreateMovements(MovementsRequest(written, accountWriterFails: true), null));
            Assert.Equal(2, written.Count);

            written.Clear();
            // With an operation id, the failed account write is the only write.
            Assert.False(Logic.CreateMovements(MovementsRequest(written, accountWriterFails: true), 55, null));
            Assert.Single(written);
        }
    }
}
