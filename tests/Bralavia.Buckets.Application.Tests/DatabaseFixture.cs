/*
 * Prepares the SQL Server database the database tests share and gives each test a transaction that
 * is never committed. DatabaseFixture runs once for the collection: it recreates buckets_tests on
 * the server named by the environment, points the global WGDB.ConnectionString at it and loads the
 * schema script. DatabaseTest subclasses then get a business logic instance, their own open
 * connection and a transaction. Their helpers insert buckets, balances and accounts through that
 * transaction, so every row disappears when the test is disposed.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Database;
using Xunit;

namespace Bralavia.Buckets.Application.Tests
{
    /// <summary>
    /// A database of the tests' own on the server that BUCKETS_CONNECTION_STRING names (see the
    /// README), made anew from the library's schema file; the host's setting points at it too.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            // Without the variable the fixture stops at once with a message, so no test in the
            // collection runs against an unknown server.
            var server = Environment.GetEnvironmentVariable("BUCKETS_CONNECTION_STRING")
                ?? throw new InvalidOperationException("BUCKETS_CONNECTION_STRING is not set: start the database as the README says.");
            using (var connection = new SqlConnection(server))
            {
                connection.Open();
                // Dropping first makes each run start from an empty database, whatever an earlier
                // run left behind.
                new SqlCommand("DROP DATABASE IF EXISTS buckets_tests", connection).ExecuteNonQuery();
                new SqlCommand("CREATE DATABASE buckets_tests", connection).ExecuteNonQuery();
            }

            // The server settings are kept and only the database is swapped, so
            // WGDB.ConnectionString and Open both reach buckets_tests.
            var builder = new DbConnectionStringBuilder { ConnectionString = server };
            builder["Database"] = "buckets_tests";
            WGDB.ConnectionString = builder.ConnectionString;

            // The schema script is read from the test output directory, so it must be copied there
            // with the build.
            var schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DataAccessLayer", "Schema", "Buckets.sql"));
            using (var connection = Open())
            {
                // GO is a batch separator for SQL tools, not a T-SQL statement. The script is
                // therefore split on lines holding only GO, and each batch is sent alone.
                foreach (var batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline))
                {
                    if (batch.Trim().Length > 0)
                    {
                        new SqlCommand(batch, connection).ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Returns an open connection to the tests' database; the caller owns it and must dispose
        /// it.
        /// </summary>
        public SqlConnection Open()
        {
            var connection = new SqlConnection(WGDB.ConnectionString);
            connection.Open();
            return connection;
        }
    }

    /// <summary>
    /// Every class in the database collection shares one fixture, so the database is created once,
    /// and xUnit does not run those classes in parallel with each other.
    /// </summary>
    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }

    /// <summary>
    /// Each test runs in a transaction of its own on the tests' database, rolled back after it.
    /// </summary>
    [Collection("database")]
    public abstract class DatabaseTest : IDisposable
    {
        protected readonly TestLogger Logger = new TestLogger();
        protected readonly IBucketsBusinessLogic Logic;
        protected readonly SqlTransaction Transaction;
        private readonly SqlConnection _connection;

        protected DatabaseTest(DatabaseFixture database)
        {
            // A new controller per test ties the logic to this test's own logger.
            Logic = new BucketsController(Logger).BucketsBusinessLogic;
            _connection = database.Open();
            // Everything a test and the logic write under this transaction is undone in Dispose.
            Transaction = _connection.BeginTransaction();
        }

        public void Dispose()
        {
            // Disposing an uncommitted transaction rolls it back, and it must happen before the
            // connection is closed.
            Transaction.Dispose();
            _connection.Dispose();
        }

        /// <summary>
        /// Runs a statement with its values as the parameters @p0, @p1, ...
        /// </summary>
        protected object Scalar(string sql, params object[] values)
        {
            // The command must carry the pending transaction, or SqlClient rejects it on this
            // connection.
            using (var command = new SqlCommand(sql, _connection, Transaction))
            {
                for (var i = 0; i < values.Length; i++)
                {
                    // AddWithValue with null leaves the parameter without a value, which SQL
                    // Server reports as not supplied, so null goes in as DBNull.
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                // Returns the first column of the first row, or null for inserts and updates that
                // return no rows.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The row is named "Bucket n", its type defaults to its id and its report order is 10
        /// minus the id, so bucket 1 gets 9 and bucket 8 gets 2.
        /// </summary>
        protected void Bucket(long id, bool enabled = true, int? expirationDays = null, long visibleFlags = 0,
                              bool kFactor = false, bool byLevels = false, long? type = null)
        {
            Scalar("INSERT INTO BUCKETS (BU_BUCKET_ID, BU_NAME, BU_BUCKET_TYPE, BU_ENABLED, BU_EXPIRATION_DAYS, BU_ORDER_ON_REPORTS, BU_VISIBLE_FLAGS, BU_K_FACTOR, BU_LEVEL_FLAGS) " +
                   "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                   id, "Bucket " + id, type ?? id, enabled, expirationDays, (int)(10 - id), visibleFlags, kFactor, byLevels);
        }

        protected void Balance(long account, long bucket, decimal value, DateTime? updated = null)
        {
            Scalar("INSERT INTO CUSTOMER_BUCKET (CBU_CUSTOMER_ID, CBU_BUCKET_ID, CBU_VALUE, CBU_UPDATED) VALUES (@p0, @p1, @p2, @p3)",
                   account, bucket, value, updated ?? DateTime.Now);
        }

        protected decimal? BalanceOf(long account, long bucket)
        {
            // Null when the account has no row for the bucket.
            return Scalar("SELECT CBU_VALUE FROM CUSTOMER_BUCKET WHERE CBU_CUSTOMER_ID = @p0 AND CBU_BUCKET_ID = @p1", account, bucket) as decimal?;
        }

        protected void Account(long account, int? level, DateTime? lastActivity = null)
        {
            Scalar("INSERT INTO ACCOUNTS (AC_ACCOUNT_ID, AC_HOLDER_LEVEL, AC_LAST_ACTIVITY) VALUES (@p0, @p1, @p2)", account, level, lastActivity);
        }
    }
}
