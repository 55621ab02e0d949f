using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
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
            var server = Environment.GetEnvironmentVariable("BUCKETS_CONNECTION_STRING")
                ?? throw new InvalidOperationException("BUCKETS_CONNECTION_STRING is not set: start the database as the README says.");
            using (var connection = new SqlConnection(server))
            {
                connection.Open();
                new SqlCommand("DROP DATABASE IF EXISTS buckets_tests", connection).ExecuteNonQuery();
                new SqlCommand("CREATE DATABASE buckets_tests", connection).ExecuteNonQuery();
            }

            var builder = new DbConnectionStringBuilder { ConnectionString = server };
            builder["Database"] = "buckets_tests";
            WGDB.ConnectionString = builder.ConnectionString;

            var schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DataAccessLayer", "Schema", "Buckets.sql"));
            using (var connection = Open())
            {
                foreach (var batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline))
                {
                    if (batch.Trim().Length > 0)
                    {
                        new SqlCommand(batch, connection).ExecuteNonQuery();
                    }
                }
            }
        }

        public SqlConnection Open()
        {
            var connection = new SqlConnection(WGDB.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs a statement with its values as the parameters @p0, @p1, ...
        /// </summary>
        public static int Execute(SqlTransaction transaction, string sql, params object[] values)
        {
            using (var command = new SqlCommand(sql, transaction.Connection, transaction))
            {
                for (var i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                return command.ExecuteNonQuery();
            }
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
