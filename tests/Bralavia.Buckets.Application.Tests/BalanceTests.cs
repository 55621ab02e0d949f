/*
 * Runs the buckets business logic against a real database, passing the fixture's Transaction to
 * every call. Each test seeds bucket definitions, accounts and balances through the DatabaseTest
 * helpers, calls one Logic entry point, then checks both the returned DTO and the rows in
 * CUSTOMER_BUCKET and CUSTOMER_BUCKET_BY_GAMING_DAY. Update and DayRow both use Day, so a write
 * and a later read of a gaming day row always meet on the same row. The assertions map bucket ids
 * to BucketId as 1 Points, 2 RankingLevelPoints, 3 CreditNr, 4 CreditRe, 5 Comp1, 8 the generated
 * and 9 the discretional level points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Constants.Legacy.Buckets;
using WELVOLIA.Common;
using Xunit;

namespace Bralavia.Buckets.Application.Tests
{
    /// <summary>
    /// A player's balances: reading, changing, batch additions and removal of empty ones.
    /// </summary>
    public class BalanceTests : DatabaseTest
    {
        /// <summary>
        /// Fixed gaming day in the same yyyyMMdd integer form that the batch test builds from the
        /// clock.
        /// </summary>
        private const int Day = 20261214;

        public BalanceTests(DatabaseFixture database) : base(database)
        {
        }

        /// <summary>
        /// Every update made here changes the balance, because UpdateCustomerBucketAmount is always
        /// true. gamingDay decides whether the Day row is written as well, and initialValue, when
        /// given, is checked against the stored balance.
        /// </summary>
        private BucketsUpdateResponseDto Update(long account, BucketId bucket, BucketOperation operation, decimal value,
                                                bool gamingDay = true, decimal? initialValue = null)
        {
            return Logic.UpdateCustomerBucket(new UpdateCustomerBucketRequestDto
            {
                AccountId = account, BucketId = bucket, Operation = operation, Value = value, InitialValue = initialValue,
                UpdateCustomerBucketAmount = true, UpdateCustomerBucketByGamingDay = gamingDay, GamingDay = Day,
            }, Transaction);
        }

        private (decimal, decimal, decimal) DayRow(long account, long bucket)
        {
            // Each column comes from its own query with the same filters. The unboxing cast
            // assumes the row exists and holds a value.
            var values = new[] { "CBUD_VALUE", "CBUD_VALUE_ADDED", "CBUD_VALUE_SUBSTRACTED" }
                .Select(column => (decimal)Scalar($"SELECT {column} FROM CUSTOMER_BUCKET_BY_GAMING_DAY WHERE CBUD_GAMING_DAY = @p0 AND CBUD_CUSTOMER_ID = @p1 AND CBUD_BUCKET_ID = @p2", Day, account, bucket))
                .ToArray();
            return (values[0], values[1], values[2]);
        }

        [Fact]
        public void APlayersBalancesAreListedForATerminalKindAndPerBucket()
        {
            // Only bit 0b010 is queried below. Buckets 1 and 4 carry it, and bucket 3 carries it
            // too but is disabled, so it is left out.
            Bucket(1, visibleFlags: 0b011);
            Bucket(4, visibleFlags: 0b110);
            Bucket(3, enabled: false, visibleFlags: 0b111);
            Balance(9, 1, 12.9m);
            Balance(9, 3, 5m);

            var response = Logic.GetBucketsByUser(9, (BucketVisibility)0b010, Transaction);
            Assert.True(response.Success, response.Message);
            // Bucket 4 has no balance yet is listed at zero. The points string shows 12.9 as 12,
            // while the credit is formatted as Currency.
            Assert.Equal(new[] { (BucketId.CreditRe, "Redeemable credit", 0m, ((Currency)0m).ToString()), (BucketId.Points, "Redemption points", 12.9m, "12") },
                         response.DataOut.Select(b => (b.BucketId, b.Name, b.Value, b.StrValue)));
            // Bit 0b001 is set on bucket 1 only.
            Assert.Equal(new[] { BucketId.Points }, Logic.GetBucketsByUser(9, (BucketVisibility)0b001, Transaction).DataOut.Select(b => b.BucketId));

            var balances = Logic.GetBucketListFromAccount(9, Transaction);
            // Unlike the visibility listing, this one includes the disabled bucket 3 and only
            // buckets that have a stored row.
            Assert.Equal(new Dictionary<BucketId, decimal> { [BucketId.Points] = 12.9m, [BucketId.CreditNr] = 5m }, balances);
            Assert.Empty(Logic.GetBucketListFromAccount(10, Transaction));
        }

        [Fact]
        public void OperationsAddSubtractSetAndSubtractDownToZero()
        {
            Balance(1, 1, 20m);
            Balance(1, 3, 3m);
            Balance(1, 4, 3m);
            Balance(1, 5, 8m);

            var added = Update(1, BucketId.Points, BucketOperation.Add, 5m);
            Assert.Equal((true, 20m, 25m), (added.Status, added.OldValue, added.NewValue));
            // Sub may go below zero: 3 - 5 = -2.
            Assert.Equal(-2m, Update(1, BucketId.CreditNr, BucketOperation.Sub, 5m).NewValue);
            // SubIncrement stops at zero, so 3 - 5 gives 0, and it takes off the full value when
            // there is enough: 8 - 5 = 3.
            Assert.Equal(0m, Update(1, BucketId.CreditRe, BucketOperation.SubIncrement, 5m).NewValue);
            Assert.Equal(3m, Update(1, BucketId.Comp1, BucketOperation.SubIncrement, 5m).NewValue);
            Assert.Equal(7m, Update(1, BucketId.Comp1, BucketOperation.Set, 7m).NewValue);
            Assert.Equal(25m, BalanceOf(1, 1));

            // A player with no balance row starts from zero.
            var first = Update(2, BucketId.Points, BucketOperation.Add, 4m);
            Assert.Equal((true, 0m, 4m), (first.Status, first.OldValue, first.NewValue));
            Assert.Equal(-4m, Update(2, BucketId.CreditNr, BucketOperation.Sub, 4m).NewValue);
            Assert.Equal(0m, Update(2, BucketId.CreditRe, BucketOperation.SubIncrement, 4m).NewValue);
            // Set works the same when no day row is written.
            Assert.Equal(6m, Update(2, BucketId.Comp1, BucketOperation.Set, 6m, gamingDay: false).NewValue);
        }

        [Fact]
        public void TheGamingDayRowAccumulatesWhatWasAddedAndSubtracted()
        {
            Balance(1, 1, 10m);

            Update(1, BucketId.Points, BucketOperation.Add, 5m);
            // The day row holds the new balance and the amounts moved that day.
            Assert.Equal((15m, 5m, 0m), DayRow(1, 1));
            Update(1, BucketId.Points, BucketOperation.Sub, 2.5m);
            Update(1, BucketId.Points, BucketOperation.Set, 20m);
            // Set from 12.5 to 20 counts as an addition of 7.5, so added is 5 + 7.5 = 12.5 and
            // subtracted is the 2.5 from Sub.
            Assert.Equal((20m, 12.5m, 2.5m), DayRow(1, 1));

            // Without the balance change only the day row is written, from the latest day's value.
            var dayOnly = Logic.UpdateCustomerBucket(new UpdateCustomerBucketRequestDto
            {
                AccountId = 1, BucketId = BucketId.Points, UpdateCustomerBucketByGamingDay = true, GamingDay = Day,
            }, Transaction);
            Assert.Equal((true, 20m, 20m), (dayOnly.Status, dayOnly.OldValue, dayOnly.NewValue));
        }

        [Fact]
        public void ChangingAPartOfTheLevelPointsRecomputesTheirTotal()
        {
            Balance(1, 8, 100m);
            Balance(1, 9, 30m);

            // Bucket 8 goes from 100 to 120, and the total in bucket 2 becomes 120 + 30 from
            // bucket 9 = 150. The total's day row records the 20 as added.
            Assert.True(Update(1, BucketId.RankingLevelPointsGenerated, BucketOperation.Add, 20m).Status);
            Assert.Equal(150m, BalanceOf(1, 2));
            Assert.Equal((150m, 20m, 0m), DayRow(1, 2));

            // The loyalty entry books additions to the total on the discretional part.
            var loyalty = Logic.UpdateCustomerBucketLoyalty(new UpdateCustomerBucketRequestDto
            {
                AccountId = 1, BucketId = BucketId.RankingLevelPoints, Operation = BucketOperation.Add, Value = 5m,
                UpdateCustomerBucketAmount = true,
            }, Transaction);
            // Old and new are those of bucket 9, 30 to 35, not those of the total.
            Assert.Equal((true, 30m, 35m), (loyalty.Status, loyalty.OldValue, loyalty.NewValue));
            Assert.Equal(155m, BalanceOf(1, 2));

            Logic.UpdateCustomerBucket(new UpdateCustomerBucketRequestDto
            {
                AccountId = 1, BucketId = BucketId.RankingLevelPointsDiscretional, Operation = BucketOperation.Sub, Value = 5m,
                UpdateCustomerBucketAmount = true, ForceNotUpdateLevelPoints = true,
            }, Transaction);
            // ForceNotUpdateLevelPoints leaves the total at 155 although bucket 9 is back to 30.
            Assert.Equal(155m, BalanceOf(1, 2));

            // The total's day row, once there, takes the total's new balance too.
            Update(1, BucketId.RankingLevelPointsGenerated, BucketOperation.Sub, 10m);
            // The recompute sums the parts, 110 + 30 = 140, so the total drops by 15, while the
            // day row books only the 10 subtracted from bucket 8.
            Assert.Equal((140m, 20m, 10m), DayRow(1, 2));
        }

        [Fact]
        public void TheInitialValueMustMatchTheStoredBalance()
        {
            Balance(1, 1, 10m);

            // 9 differs from the stored 10, so the call reports Status false and names the given
            // value in LogMessage.
            var stale = Update(1, BucketId.Points, BucketOperation.Add, 5m, initialValue: 9m);
            Assert.False(stale.Status);
            Assert.Contains("InitialValue=9", stale.LogMessage);
            Assert.True(Update(1, BucketId.Points, BucketOperation.Add, 5m, initialValue: 15m).Status);
            Assert.Equal(20m, BalanceOf(1, 1));

            // A null request is answered with Status false rather than an exception.
            Assert.False(Logic.UpdateCustomerBucket(null, Transaction).Status);
        }

        [Fact]
        public void WonValuesAreAddedForManyAccountsFromATable()
        {
            Balance(1, 1, 10m);

            // Each item adds its WonValue to that account's bucket.
            var response = Logic.BatchUpdateBuckets(new BatchUpdateBucketsRequestDto
            {
                Items = new List<BucketItemDto>
                {
                    new BucketItemDto { AccountId = 1, BucketId = BucketId.Points, WonValue = 2.5m, PpsSessionId = 11, PpsTerminalId = 3 },
                    new BucketItemDto { AccountId = 2, BucketId = BucketId.CreditNr, WonValue = 4m, PpsSessionId = 12, PpsTerminalId = 3, TerminalName = "T3" },
                },
            }, Transaction);

            Assert.True(response.Success, response.Message);
            // InitialBalance is the balance before the addition. Account 2 had no row, so it
            // starts from 0.
            Assert.Equal(new[] { (1L, 10m, 2.5m, 11L), (2L, 0m, 4m, 12L) },
                         response.DataOut.Items.Select(i => (i.AccountId, i.InitialBalance, (decimal)i.WonValue, i.PpsSessionId.Value)));
            Assert.Equal((12.5m, 4m), (BalanceOf(1, 1).Value, BalanceOf(2, 3).Value));
            // The batch writes the day row for the current date as a yyyyMMdd number, not for Day.
            var today = int.Parse(DateTime.Now.ToString("yyyyMMdd"));
            Assert.Equal(4m, Scalar("SELECT CBUD_VALUE_ADDED FROM CUSTOMER_BUCKET_BY_GAMING_DAY WHERE CBUD_GAMING_DAY = @p0 AND CBUD_CUSTOMER_ID = 2", today));
            // An empty item list succeeds and returns no items.
            Assert.Empty(Logic.BatchUpdateBuckets(new BatchUpdateBucketsRequestDto { Items = new List<BucketItemDto>() }, Transaction).DataOut.Items);
        }

        [Fact]
        public void EmptyBalancesAreRemoved()
        {
            Account(1, 0, DateTime.Now.AddHours(-1));
            Account(2, 0, DateTime.Now);
            Balance(1, 1, 0m);
            Balance(2, 1, 0m);
            Balance(3, 1, 0m);
            Balance(3, 4, 2m);
            Balance(0, 1, 5m);

            var opening = DateTime.Today;
            // The call returns the opening it ran for. Two of the five rows are removed, yet
            // account 1's zero row stays.
            Assert.Equal(opening, Logic.BucketsEmpty(opening.AddDays(-1), opening, Transaction).DataOut);
            Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM CUSTOMER_BUCKET"));
            Assert.Equal(0m, BalanceOf(1, 1));

            // Once emptied for today's opening, it does not run again.
            Balance(2, 1, 0m);
            Assert.Equal(opening, Logic.BucketsEmpty(opening, opening, Transaction).DataOut);
            Assert.Equal(0m, BalanceOf(2, 1));

            // The call returns true while rows are removed and false once it finds none. After the
            // three calls two rows remain, and the non-zero balance of account 3 is among them.
            Assert.True(Logic.BatchBucketsEmpty(1, Transaction));
            Assert.True(Logic.BatchBucketsEmpty(5, Transaction));
            Assert.False(Logic.BatchBucketsEmpty(5, Transaction));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM CUSTOMER_BUCKET"));

            // Removes the row of customer id 0 even though it holds 5, and keeps account 3's
            // balance.
            Assert.True(Logic.BucketsCustomerIdEmpty(Transaction));
            Assert.Null(BalanceOf(0, 1));
            Assert.Equal(2m, BalanceOf(3, 4));
        }
    }
}
