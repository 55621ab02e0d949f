/*
 * Tests how a play session's coin-in turns into a won amount per bucket, from each bucket's A and
 * B factors for the account's level, the terminal's theoretical payout when the bucket uses the K
 * factor, and any multiplier scheduled for the terminal and level. The constructor builds one
 * account at level 2 and four buckets with different settings; each test then reads the results
 * through Logic within the shared Transaction. The last test carries the computed amounts through
 * the mappers into movement creation with capturing delegates.
 */
using System.Collections.Generic;
using System.Linq;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Mappers;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using WELVOLIA.Common;
using Xunit;

namespace Bralavia.Buckets.Application.Tests
{
    /// <summary>
    /// What a play session earns per bucket: factors by level, payout, multipliers.
    /// </summary>
    public class WonBucketsTests : DatabaseTest
    {
        /// <summary>
        /// Level row insert: bucket, level, A factor, B factor; level 0 is used for buckets not set
        /// by levels.
        /// </summary>
        private const string Level = "INSERT INTO BUCKET_LEVELS (BUL_BUCKET_ID, BUL_LEVEL_ID, BUL_A_FACTOR, BUL_B_FACTOR) VALUES (@p0, @p1, @p2, @p3)";

        public WonBucketsTests(DatabaseFixture database) : base(database)
        {
            // GetAccountLevel later reads level 2 for account 1.
            Account(1, 2);
            // Points go by the holder's level and take off the payout (K); credit takes every row.
            Bucket(1, kFactor: true, byLevels: true);
            // Only the level 2 row matches the account, so Points earns with A = 1 and B = 10; the
            // level 1 row must be ignored.
            Scalar(Level, 1L, 2, 1m, 10m);
            Scalar(Level, 1L, 1, 5m, 1m);
            Bucket(3);
            // CreditNr is not set by levels, so its level 0 row (A = 2, B = 100) applies.
            Scalar(Level, 3L, 0, 2m, 100m);
            Bucket(8, byLevels: true);
            Scalar(Level, 8L, 2, 1m, 1m);
            // A disabled bucket with a factor row, which must earn nothing.
            Bucket(4, enabled: false);
            Scalar(Level, 4L, 0, 1m, 1m);
            Scalar("INSERT INTO TERMINALS (TE_TERMINAL_ID, TE_THEORETICAL_PAYOUT) VALUES (5, 0.95)");
            // At terminal 5 and level 2 the credit bucket counts double.
            Scalar("INSERT INTO BUCKETS_MULTIPLIER_TO_APPLY (BMA_BUCKET_ID, BMA_TERMINAL_ID, BMA_LEVEL, BMA_MULTIPLIER) VALUES (77, 5, 2, 2)");
            // Schedule 77 affects bucket 3, so the multiplier of 2 reaches CreditNr and no other
            // bucket.
            Scalar("INSERT INTO BUCKETS_MULTIPLIER_SCHEDULE (BM_BUCKET_ID, BM_BUCKET_AFECTED_ID) VALUES (77, 3)");
        }

        /// <summary>
        /// 100 of coin-in on account 1, session 40; a PvPointsMultiplier of 1 keeps it out of the
        /// numbers.
        /// </summary>
        private static ComputeWonBucketsRequestDto Session(int terminal = 5)
        {
            return new ComputeWonBucketsRequestDto
            {
                AccountId = 1, PlaySessionId = 40, CoinInNationalCurrency = 100m,
                TerminalInfo = new TerminalInfoDto { TerminalId = terminal, PvPointsMultiplier = 1m },
            };
        }

        [Fact]
        public void ASessionEarnsByLevelFactorsPayoutAndMultiplier()
        {
            var won = Logic.ComputeWonBuckets(Session(), Transaction);

            Assert.True(won.Success, won.Message);
            // Points: 100 × (1 − 0.95) × 1 / 10 = 0.50. CreditNr: 100 × 2 / 100 = 2, doubled by
            // the multiplier to 4.00. Buckets 4 and 8 do not appear.
            Assert.Equal(new[] { (BucketId.Points, 0.50m), (BucketId.CreditNr, 4.00m) },
                         won.DataOut.Dict.OrderBy(w => w.Key).Select(w => (w.Key, w.Value.WonValue)));
            Assert.All(won.DataOut.Dict.Values, w => Assert.Equal((1L, 40L, true), (w.AccountId, w.PlaySessionId.Value, w.ValueHaveToBeAwarded)));

            var points = Logic.ComputeWonBuckets(Session(), BucketId.Points, Transaction);
            Assert.Equal((true, 0.50m), (points.DataOut.BucketHaveToBeAwarded, points.DataOut.WonBucket));
            // Asking for a bucket that earned nothing gives this message rather than a zero
            // amount.
            Assert.Equal("bucketId not found", Logic.ComputeWonBuckets(Session(), BucketId.CreditRe, Transaction).Message);

            // A payout that cannot be read fails the session rather than earning as at payout 0.
            Scalar("INSERT INTO GENERAL_PARAMS (GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE) VALUES ('PlayerTracking', 'TerminalDefaultPayout', 'none')");
            // Terminal 5 has its own payout, yet the unreadable default still fails the session
            // with this message.
            Assert.StartsWith("Calling GetTheoreticalPayout", Logic.ComputeWonBuckets(Session(), Transaction).Message);
        }

        [Fact]
        public void TheKFactorTakesOffThePayoutAndTheMultiplierOnlyAppliesToItsBucket()
        {
            // This overload takes the payout as an argument; 0.95 gives the same 0.50 as the
            // database payout.
            Assert.Equal(0.50m, Logic.ComputeWonBuckets(Session(), 0.95m, Transaction).DataOut.Dict[BucketId.Points].WonValue);
            Scalar("UPDATE BUCKETS SET BU_K_FACTOR = @p0 WHERE BU_BUCKET_ID = 1", false);
            // Without the K factor the payout is not applied: 100 × 1 / 10 = 10.00.
            Assert.Equal(10.00m, Logic.ComputeWonBuckets(Session(), 0.95m, Transaction).DataOut.Dict[BucketId.Points].WonValue);

            Assert.Equal(2m, Logic.GetBucketMultiplier(new GetBucketMultiplierRequestDto { TerminalId = 5, LevelId = 2, BucketId = BucketId.CreditNr }, Transaction));
            Assert.Equal(1m, Logic.GetBucketMultiplier(new GetBucketMultiplierRequestDto { TerminalId = 5, LevelId = 2, BucketId = BucketId.Points }, Transaction));
            // Another terminal, or another bucket, or a null request all fall back to a multiplier
            // of 1.
            Assert.Equal(1m, Logic.GetBucketMultiplier(new GetBucketMultiplierRequestDto { TerminalId = 6, LevelId = 2, BucketId = BucketId.CreditNr }, Transaction));
            Assert.Equal(1m, Logic.GetBucketMultiplier(null, Transaction));

            // Any ELP mode earns nothing.
            var elp = Session();
            elp.ElpMode = 1;
            // With ElpMode set the result has no dictionary at all, not an empty one.
            Assert.Null(Logic.ComputeWonBuckets(elp, 0.95m, Transaction).DataOut.Dict);
        }

        [Fact]
        public void TheFactorsLevelAndPayoutAreReadForTheSession()
        {
            var buckets = Logic.GetBucketsDataTableByAccount(1, Transaction).DataOut;
            // Only enabled buckets come back, with the factors for the account's level; bucket 8
            // is left out as well.
            Assert.Equal(new[] { (1L, 1m, 10m, true), (3L, 2m, 100m, false) },
                         buckets.OrderBy(b => b.BucketId).Select(b => (b.BucketId, b.AFactor, b.BFactor, b.KFactor)));
            Assert.Equal(2, Logic.GetAccountLevel(1, Transaction));
            // Account 2 was never created and reads as level 0.
            Assert.Equal(0, Logic.GetAccountLevel(2, Transaction));

            Assert.Equal(0.95m, Logic.GetTheoreticalPayout(5, Transaction).DataOut);
            Scalar("INSERT INTO TERMINALS (TE_TERMINAL_ID) VALUES (6)");
            Scalar("INSERT INTO GENERAL_PARAMS (GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE) VALUES ('PlayerTracking', 'TerminalDefaultPayout', '90')");
            // A terminal without a payout uses the default parameter, read as a percentage: 90
            // becomes 0.90.
            Assert.Equal(0.90m, Logic.GetTheoreticalPayout(6, Transaction).DataOut);
            // An unknown terminal yields 0 rather than failing.
            Assert.Equal(0m, Logic.GetTheoreticalPayout(7, Transaction).DataOut);
        }

        [Fact]
        public void WonBucketsAreKeptOneABucketAndWrittenAsMovements()
        {
            var won = Logic.ComputeWonBuckets(Session(), Transaction).DataOut;
            // Adding a won bucket already in the dictionary replaces its entry, so there is still
            // one entry per bucket.
            var replaced = Logic.AddWonBucketToDict(new WonBucketDictRequestDto { Dict = won.Dict }, new WonBucketDto { AccountId = 1, WonValue = 3m }, BucketId.Points);
            Assert.Equal(3m, replaced.Dict[BucketId.Points].WonValue);
            Assert.Equal(2, replaced.Dict.Count);

            var mapper = new BucketsMapper();
            var written = new List<CreateMovementAccountDto>();
            // The delegates stand in for writing movements: account movements are captured and
            // cashier movements always succeed.
            var request = new CreateMovementsRequestDto
            {
                AccountMovementType = MovementType.BucketsManualAdd,
                CashierMovementType = CASHIER_MOVEMENT.BUCKETS_PAYMENT,
                Items = mapper.Map(mapper.Map(replaced)),
                CreateMovementAccount = (movement, tx) => { written.Add(movement); return true; },
                CreateMovementCashier = (movement, tx) => true,
            };
            Assert.True(Logic.CreateMovements(request, 9, Transaction));
            // One account movement per bucket, each adding its won value: 3 for the replaced
            // Points entry and 4 for CreditNr.
            Assert.Equal(new[] { ((MovementType)1201, 3m), ((MovementType)1203, 4m) },
                         written.OrderBy(m => m.Type).Select(m => (m.Type, m.AddAmount)));
        }
    }
}
