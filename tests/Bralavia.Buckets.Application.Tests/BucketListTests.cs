using System.Linq;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;
using Bralavia.Buckets.Application.Controllers;
using Xunit;

namespace Bralavia.Buckets.Application.Tests
{
    [Collection("database")]
    public class BucketListTests
    {
        private readonly DatabaseFixture _database;
        private readonly IBucketsBusinessLogic _logic = new BucketsController(new TestLogger()).BucketsBusinessLogic;

        public BucketListTests(DatabaseFixture database)
        {
            _database = database;
        }

        [Fact]
        public void BucketsAreListedWithTheirNamesAndExpiry()
        {
            using (var connection = _database.Open())
            using (var transaction = connection.BeginTransaction())
            {
                const string insert = "INSERT INTO BUCKETS (BU_BUCKET_ID, BU_NAME, BU_BUCKET_TYPE, BU_ENABLED, BU_EXPIRATION_DAYS, BU_EXPIRATION_DATE, BU_VISIBLE_FLAGS) VALUES (@p0, @p1, @p0, @p2, @p3, @p4, 0)";
                DatabaseFixture.Execute(transaction, insert, 4L, "Credit", true, null, "12/31");
                DatabaseFixture.Execute(transaction, insert, 1L, "Points", true, 30, null);

                var response = _logic.GetBucketDataList(transaction);

                Assert.True(response.Success, response.Message);
                var list = response.DataOut;
                Assert.Equal(new[] { 1L, 4L }, list.Select(b => b.Id));
                Assert.Equal(new[] { "Redemption points", "Redeemable credit" }, list.Select(b => b.Name));
                Assert.Equal(new[] { 30, 0 }, list.Select(b => b.ExpirationDays));
                Assert.Equal(new[] { "", "12/31" }, list.Select(b => b.ExpirationDate));
                Assert.Equal("Redeemable credit", _logic.GetBucketName(4, list));
                Assert.Equal("", _logic.GetBucketName(7, list));
            }
        }
    }
}
