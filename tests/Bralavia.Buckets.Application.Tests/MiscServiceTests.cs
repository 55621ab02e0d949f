/*
 * Checks that MiscService reads its site flags from GENERAL_PARAMS on each access. The rows are
 * written on separate autocommitted connections rather than a test transaction, so the finally
 * block deletes them for the other classes sharing the database.
 */
using System.Data.SqlClient;
using Bralavia.Buckets.Application.Services;
using Xunit;

namespace Bralavia.Buckets.Application.Tests
{
    /// <summary>
    /// The site's flags, read from GENERAL_PARAMS on a connection of their own.
    /// </summary>
    [Collection("database")]
    public class MiscServiceTests
    {
        private readonly DatabaseFixture _database;

        public MiscServiceTests(DatabaseFixture database)
        {
            _database = database;
        }

        private void Run(string sql)
        {
            using (var connection = _database.Open())
            {
                new SqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        [Fact]
        public void FlagsAreReadFromTheSitesSettings()
        {
            var service = new MiscService();
            // With no rows both flags read false.
            Assert.False(service.MexicoRouteEnabled);
            Assert.False(service.IsGamingHallModeEnabled);

            try
            {
                Run("INSERT INTO GENERAL_PARAMS (GP_GROUP_KEY, GP_SUBJECT_KEY, GP_KEY_VALUE) VALUES ('MexicoRoute', 'Enabled', '1'), ('GamingHall', 'Enabled', 'True')");
                // The same instance sees the new rows, so the values are not cached; both '1' and
                // 'True' count as enabled.
                Assert.True(service.MexicoRouteEnabled);
                Assert.True(service.IsGamingHallModeEnabled);

                Run("UPDATE GENERAL_PARAMS SET GP_KEY_VALUE = 'yes'");
                // Other text such as 'yes' reads false.
                Assert.False(service.MexicoRouteEnabled);
            }
            finally
            {
                Run("DELETE FROM GENERAL_PARAMS");
            }
        }
    }
}
