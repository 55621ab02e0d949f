/*
 * Tests how a bucket profile stores per-bucket permissions and day/player limits, and how those
 * rows drive the bucket lists, properties, grant limit checks and audit text. Every test writes
 * through Limits and reads back through Logic inside the shared Transaction, so all rows exist
 * only within that test's data. Granted writes raw operation and movement rows that
 * GetCurrentAmountGranted and IsBucketLimitExceeded sum. A limit of 0 is treated as no limit, and
 * a bucket with no profile row falls back to full permissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Constants.Legacy.Buckets;
using WELVOLIA.Common;
using Xunit;

namespace Bralavia.Buckets.Application.Tests
{
    /// <summary>
    /// A user profile's permissions and limits per bucket, and the limit check on grants.
    /// </summary>
    public class ProfileTests : DatabaseTest
    {
        /// <summary>
        /// Fixed profile and user ids shared by every helper and assertion, so rows written by
        /// Limits and Granted are the ones the checks read.
        /// </summary>
        private const long Profile = 7;
        private const long User = 70;

        public ProfileTests(DatabaseFixture database) : base(database)
        {
        }

        /// <summary>
        /// Saves one bucket's settings for Profile through the batch update and asserts success;
        /// calling it again for the same bucket must overwrite rather than add a row.
        /// </summary>
        private void Limits(long bucket, bool add, bool set, bool subtract, decimal day, decimal player)
        {
            var entry = new BucketProfileRequestDto
            {
                BucketId = (BucketId)bucket, ProfileId = Profile, PermissionAdd = add, PermissionSet = set,
                PermissionSubtract = subtract, LimitByDay = day, LimitByPlayer = player,
            };
            Assert.True(Logic.UpdateBucketByProfile(new UpdateBucketByProfileRequestDto
            {
                ProfileId = Profile, ListBucketProfile = new List<BucketProfileRequestDto> { entry },
            }, Transaction));
        }

        [Fact]
        public void SavedSettingsAreInsertedThenUpdated()
        {
            Bucket(1);
            Limits(1, true, false, true, 100m, 0m);
            // The second call for bucket 1 must update the row the first one inserted.
            Limits(1, false, true, false, 50m, 20m);

            // Only one row after two saves, which proves the second save was an update.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM BUCKET_LIMITS_PROFILE"));
            var saved = Logic.GetBucketByProfile(BucketId.Points, Profile, Transaction);
            Assert.Equal((false, true, false, 50m, 20m),
                         (saved.PermissionAdd, saved.PermissionSet, saved.PermissionSubtract, saved.LimitByDay, saved.LimitByPlayer));
            // A null request is reported as failure rather than thrown.
            Assert.False(Logic.UpdateBucketByProfile(null, Transaction));
        }

        [Fact]
        public void AProfileGrantsEverythingUnlessItsRowSaysOtherwise()
        {
            Bucket(1);
            Bucket(4);
            Bucket(8);
            // Only bucket 4 gets a profile row; bucket 1 has none and must show defaults.
            Limits(4, false, true, false, 30m, 10m);

            var list = Logic.GetBucketsByProfile(Profile, Transaction);
            Assert.Equal(new[] { BucketId.CreditRe, BucketId.Points }, list.Select(b => b.BucketId));
            // CreditRe keeps its saved settings (no add, day limit 30), while Points has no row
            // and defaults to add allowed with limit 0.
            Assert.Equal(new[] { (false, 30m), (true, 0m) }, list.Select(b => (b.PermissionAdd, b.LimitByDay)));
            // The name is taken from the bucket created by Bucket(4).
            Assert.Equal("Bucket 4", list[0].BucketName);

            // The generated level points are left out of the list, so they fall back to the bucket.
            var generated = Logic.GetBucketByProfile(BucketId.RankingLevelPointsGenerated, Profile, Transaction);
            Assert.Equal((BucketType.RankingLevelPointsGenerated, true, Profile),
                         (generated.BucketType, generated.PermissionSubtract, generated.ProfileId));
            // BucketProfile must resolve the same bucket type as GetBucketByProfile.
            Assert.Equal(generated.BucketType, Logic.BucketProfile(BucketId.RankingLevelPointsGenerated, Profile, Transaction).BucketType);
        }

        [Fact]
        public void PropertiesFollowTheProfileAndTheBucket()
        {
            Bucket(4);
            Bucket(8);
            // Only CreditRe gets a profile row here: it allows set and denies add and subtract.
            Limits(4, false, true, false, 0m, 0m);

            var credit = Logic.GetProperties(BucketId.CreditRe, Profile, Transaction);
            // The GUI flags follow the profile's permissions, and the saved PermissionSet is
            // returned inside BucketProfile.
            Assert.Equal((false, true, false, false, true), (credit.GuiCanAdd, credit.GuiCanSet, credit.CashierCanSub, credit.VisibleLcdEnabled, credit.BucketProfile.PermissionSet));
            var generated = Logic.GetProperties(BucketId.RankingLevelPointsGenerated, Profile, Transaction);
            Assert.Equal((false, false, true), (generated.GuiCanAdd, generated.CashierCanSub, generated.CanDisable));

            // The overload without a profile returns the bucket's own fixed properties.
            var fixedPoints = Logic.GetProperties(BucketId.Points, Transaction);
            Assert.Equal((false, true, false), (fixedPoints.CanDisable, fixedPoints.GuiCanSet, fixedPoints.CashierCanSet));
            Assert.True(Logic.GetProperties(BucketId.RankingLevelPointsDiscretional, Transaction).CashierCanSet);
        }

        /// <summary>
        /// Writes one operation and one account movement for that operation, so the user who
        /// granted a movement is found through AO_USER_ID.
        /// </summary>
        private void Granted(long account, MovementType type, decimal add, decimal sub, DateTime when, long user = User)
        {
            // Operation ids are the row count plus one, so each call gets the next id as long as
            // only this helper writes operations.
            var operation = (long)Scalar("SELECT COUNT(*) FROM ACCOUNT_OPERATIONS") + 1;
            Scalar("INSERT INTO ACCOUNT_OPERATIONS (AO_OPERATION_ID, AO_USER_ID) VALUES (@p0, @p1)", operation, user);
            Scalar("INSERT INTO ACCOUNT_MOVEMENTS (AM_ACCOUNT_ID, AM_TYPE, AM_ADD_AMOUNT, AM_SUB_AMOUNT, AM_DATETIME, AM_OPERATION_ID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                   account, (int)type, add, sub, when, operation);
        }

        /// <summary>
        /// Asks whether granting amount on CreditNr to account 1 by User under Profile would break
        /// a limit.
        /// </summary>
        private IsBucketLimitExceededResponseDto Check(decimal amount)
        {
            return Logic.IsBucketLimitExceeded(new IsBucketLimitExceededRequestDto
            {
                BucketId = BucketId.CreditNr, ProfileId = Profile, AccountId = 1, UserId = User, AmountToGrant = amount,
            }, Transaction);
        }

        [Fact]
        public void TodaysManualGrantsOfTheUserAreSummedForTheDayAndThePlayer()
        {
            Granted(1, MovementType.BucketsManualAdd + 3, 40m, 0m, DateTime.Now);
            Granted(2, MovementType.BucketsManualAdd + 3, 25m, 0m, DateTime.Now);
            Granted(1, MovementType.BucketsManualSet + 3, 0m, 15m, DateTime.Now);
            // The lines below must be ignored: yesterday's grant, another user's grant and a
            // movement of another bucket's type, each 500 so any leak would show.
            Granted(1, MovementType.BucketsManualAdd + 3, 500m, 0m, DateTime.Now.AddDays(-1));
            Granted(1, MovementType.BucketsManualAdd + 3, 500m, 0m, DateTime.Now, user: 71);
            Granted(1, MovementType.BucketsManualAdd + 4, 500m, 0m, DateTime.Now);

            var granted = Logic.GetCurrentAmountGranted(new GetCurrentAmountGrantedRequestDto
            {
                BucketId = BucketId.CreditNr, AccountId = 1, UserId = User,
            }, Transaction);

            Assert.True(granted.Success, granted.Message);
            // Day total 80 = 40 + 25 + 15, all of User's grants today over both accounts, with the
            // set movement's 15 counted from its subtract column; player total 55 = 40 + 15 on
            // account 1 only.
            Assert.Equal((80m, 55m), (granted.DataOut.AmountGrantedDay, granted.DataOut.AmountGrantedPlayer));
            Assert.False(Logic.GetCurrentAmountGranted(null, Transaction).Success);
        }

        [Fact]
        public void GrantsAreCheckedAgainstTheDayAndPlayerLimits()
        {
            Bucket(3);
            // With no profile row for bucket 3 even 1000 is allowed.
            Assert.False(Check(1000m).IsBucketLimitExceeded);

            Granted(1, MovementType.BucketsManualAdd + 3, 60m, 0m, DateTime.Now);
            // Today's day total becomes 90 (both accounts) and the player total 60 (account 1
            // only).
            Granted(2, MovementType.BucketsManualAdd + 3, 30m, 0m, DateTime.Now);

            Limits(3, true, true, true, 100m, 0m);
            // Day limit 100: 90 + 10 = 100 still fits, and no message is set.
            Assert.Equal((false, null), (Check(10m).IsBucketLimitExceeded, Check(10m).Message));
            // 90 + 11 = 101 goes over the day limit of 100.
            Assert.Equal((true, "The amount would exceed the day limit"), (Check(11m).IsBucketLimitExceeded, Check(11m).Message));
            Limits(3, true, true, true, 90m, 0m);
            // With the day limit at 90 the total already equals it, so even 1 is refused with the
            // "reached" message.
            Assert.Equal((true, "The day limit has been reached"), (Check(1m).IsBucketLimitExceeded, Check(1m).Message));

            // Day limit 0 means no day limit, so only the player limit of 70 applies: 60 + 10
            // fits.
            Limits(3, true, true, true, 0m, 70m);
            Assert.False(Check(10m).IsBucketLimitExceeded);
            Assert.Equal((true, "The amount would exceed the player limit"), (Check(11m).IsBucketLimitExceeded, Check(11m).Message));
            Limits(3, true, true, true, 0m, 60m);
            // Player limit 60 equals the 60 already granted to account 1, so it is reported as
            // reached.
            Assert.Equal((true, "The player limit has been reached"), (Check(1m).IsBucketLimitExceeded, Check(1m).Message));

            // Unlike the other methods, a null request throws here instead of returning a failure.
            Assert.Throws<Exception>(() => Logic.IsBucketLimitExceeded(null, Transaction));
        }

        [Fact]
        public void TheAuditTextIsMadeFromASavedProfile()
        {
            Bucket(3);
            Limits(3, true, false, true, 25m, 0m);

            var text = Logic.AuditBucketProfile(Logic.GetBucketByProfile(BucketId.CreditNr, Profile, Transaction));

            // Booleans become Yes/No, the day limit is formatted as Currency, and a player limit
            // of 0 is written as Unlimited.
            Assert.Equal($"Add: Yes, Set: No, Subtract: Yes, Day limit: {(Currency)25m}, Player limit: Unlimited", text);
        }
    }
}
