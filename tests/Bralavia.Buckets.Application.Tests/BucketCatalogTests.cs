/*
 * Checks the bucket catalogue read from the BUCKETS table, inside each test's rolled-back
 * transaction. It covers the listing and name lookups by id, movement code and type. It also
 * covers the info row and type, the id lists with their filters, and the comparison of two
 * buckets' k-factor and level factors. Rows come from the base class's Bucket helper, which stores
 * the name "Bucket n" and a report order of 10 minus the id. The names and orders asserted here
 * are therefore what the logic itself returns, not the stored text.
 */
using System.Linq;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using WELVOLIA.Common;
using Xunit;

namespace Bralavia.Buckets.Application.Tests
{
    /// <summary>
    /// The buckets' own settings: list, names, types, ids and configuration.
    /// </summary>
    public class BucketCatalogTests : DatabaseTest
    {
        public BucketCatalogTests(DatabaseFixture database) : base(database)
        {
        }

        [Fact]
        public void BucketsAreListedWithTheirNamesAndExpiry()
        {
            Bucket(4);
            // Bucket 4 has no expiration days, so it gets a fixed date instead. It is inserted
            // before bucket 1 yet listed after it, so the listing follows neither insertion order
            // nor report order (6 for bucket 4, 9 for bucket 1).
            Scalar("UPDATE BUCKETS SET BU_EXPIRATION_DATE = @p0 WHERE BU_BUCKET_ID = 4", "12/31");
            Bucket(1, expirationDays: 30);

            var response = Logic.GetBucketDataList(Transaction);

            Assert.True(response.Success, response.Message);
            var list = response.DataOut;
            Assert.Equal(new[] { 1L, 4L }, list.Select(b => b.Id));
            Assert.Equal(new[] { "Redemption points", "Redeemable credit" }, list.Select(b => b.Name));
            // A null BU_EXPIRATION_DAYS comes back as 0, and a null expiration date comes back as
            // an empty string.
            Assert.Equal(new[] { 30, 0 }, list.Select(b => b.ExpirationDays));
            Assert.Equal(new[] { "", "12/31" }, list.Select(b => b.ExpirationDate));
            Assert.Equal("Redeemable credit", Logic.GetBucketName(4, list));
            // The list overload only searches the list it is given; an id not in it yields an
            // empty name rather than a failure.
            Assert.Equal("", Logic.GetBucketName(7, list));
        }

        [Fact]
        public void NamesComeFromTheBucketIdOrTheMovementCode()
        {
            Bucket(1);
            Bucket(4);

            Assert.Equal("Redeemable credit", Logic.GetBucketName(BucketId.CreditRe, Transaction).DataOut);
            // Movement codes resolve to a bucket: the account code gives the name asserted for
            // bucket 4 above, and the cashier expiry code plus 1 gives that of bucket 1.
            Assert.Equal("Redeemable credit", Logic.GetBucketName((MovementType)1304, Transaction).DataOut);
            Assert.Equal("Redemption points", Logic.GetBucketName(CASHIER_MOVEMENT.BUCKETS_EXPIRED + 1, Transaction).DataOut);
            // By type, the name is expected to equal the promotion credit type name, and this
            // overload takes no transaction.
            Assert.Equal(AccountPromotionCreditTypes.GetName(ACCOUNT_PROMO_CREDIT_TYPE.NR2, ""),
                         Logic.GetBucketNameByType(BucketType.PromotionTwoCreditNonRedeemable));

            // Comp3 has no row in this transaction, so the lookup fails with a fixed message
            // instead of returning an empty name.
            var missing = Logic.GetBucketName(BucketId.Comp3, Transaction);
            Assert.False(missing.Success);
            Assert.Equal("GetBucketName not found", missing.Message);
        }

        [Fact]
        public void InfoAndTypeAreReadFromTheBucketRow()
        {
            // Type 7 is stored apart from the id, so the asserted BucketType.Comp3 comes from the
            // row's type column, found under BucketId.Comp1.
            Bucket(5, enabled: false, type: 7);

            var info = Logic.GetBucketInfo(BucketId.Comp1, Transaction);
            Assert.True(info.Success, info.Message);
            Assert.Equal(("Comp 1 redemption points", false, BucketType.Comp3),
                         (info.DataOut.BucketName, info.DataOut.BucketEnabled, info.DataOut.BucketType));

            Assert.Equal(BucketType.Comp3, Logic.GetBucketType(BucketId.Comp1, Transaction));
            // A movement code plus the bucket's id resolves to the same row, for both account and
            // cashier codes.
            Assert.Equal(BucketType.Comp3, Logic.GetBucketType(MovementType.BucketsManualSet + 5, Transaction));
            Assert.Equal(BucketType.Comp3, Logic.GetBucketType(CASHIER_MOVEMENT.BUCKETS_PAYMENT + 5, Transaction));
            // Without a row, the type lookup returns Unknown instead of failing, while the info
            // lookup reports failure.
            Assert.Equal(BucketType.Unknown, Logic.GetBucketType(BucketId.Comp2, Transaction));
            Assert.False(Logic.GetBucketInfo(BucketId.Comp2, Transaction).Success);
        }

        [Fact]
        public void IdsCanBeLimitedToEnabledBucketsAndLeaveOutTheGeneratedLevelPoints()
        {
            // On an empty table no bucket is enabled.
            Assert.False(Logic.HasBucketsEnabled(Transaction));
            Bucket(1);
            Bucket(3, enabled: false);
            Bucket(8);

            var all = new GetBucketsIdRequestDto { IncludeBucketSubsetLevel = true };
            // Report orders are 2, 7 and 9 for ids 8, 3 and 1, so the ids come out by ascending
            // report order.
            Assert.Equal(new[] { 8L, 3L, 1L }, Logic.GetBucketsId(all, Transaction).DataOut);
            all.OnlyEnabledBuckets = true;
            // Bucket 8 shows only with IncludeBucketSubsetLevel, and disabled bucket 3 drops out
            // with OnlyEnabledBuckets.
            Assert.Equal(new[] { 8L, 1L }, Logic.GetBucketsId(all, Transaction).DataOut);
            Assert.Equal(new[] { 1L }, Logic.GetBucketsId(new GetBucketsIdRequestDto { OnlyEnabledBuckets = true }, Transaction).DataOut);
            Bucket(5, enabled: false);
            Scalar("UPDATE BUCKETS SET BU_ORDER_ON_REPORTS = NULL WHERE BU_BUCKET_ID = 5");
            // A null report order sorts before every number, so bucket 5 comes first. Without
            // either flag, disabled buckets stay and bucket 8 is left out.
            Assert.Equal(new[] { 5L, 3L, 1L }, Logic.GetBucketsId(new GetBucketsIdRequestDto(), Transaction).DataOut);
            // A null request is reported as a failure rather than thrown.
            Assert.False(Logic.GetBucketsId(null, Transaction).Success);
            Assert.True(Logic.HasBucketsEnabled(Transaction));
        }

        [Fact]
        public void BucketsAreAlikeWithTheSameKFactorAndALevelOfTheSameFactors()
        {
            Bucket(1, kFactor: true);
            Bucket(3, kFactor: true);
            Bucket(4, kFactor: false);
            const string level = "INSERT INTO BUCKET_LEVELS (BUL_BUCKET_ID, BUL_LEVEL_ID, BUL_A_FACTOR, BUL_B_FACTOR) VALUES (@p0, @p1, @p2, @p3)";
            // Every bucket gets one level with the same A and B factors, so at first only the
            // k-factor tells buckets 1 and 4 apart.
            Scalar(level, 1L, 1, 1m, 10m);
            Scalar(level, 3L, 1, 1m, 10m);
            Scalar(level, 4L, 1, 1m, 10m);

            Assert.True(Logic.BucketsHaveSameConfiguration(BucketId.Points, BucketId.CreditNr, Transaction));
            Assert.False(Logic.BucketsHaveSameConfiguration(BucketId.Points, BucketId.CreditRe, Transaction));
            // Changing only bucket 3's B factor is enough to make it differ from bucket 1, even
            // though the k-factors still match.
            Scalar("UPDATE BUCKET_LEVELS SET BUL_B_FACTOR = 20 WHERE BUL_BUCKET_ID = 3");
            Assert.False(Logic.BucketsHaveSameConfiguration(BucketId.Points, BucketId.CreditNr, Transaction));
        }
    }
}
