/*
 * Recreates an empty buckets_example database on the server named by BUCKETS_CONNECTION_STRING,
 * points WGDB.ConnectionString at it and loads the schema script batch by batch. Seed and then Run
 * share one transaction on that connection, committed only after both finish, so the seeded rows
 * and the jobs' changes persist together or not at all. Seed writes two buckets, their level
 * factors, terminal 5 and accounts 1001 and 1002; Run drives BucketsBusinessLogic over those rows
 * and prints what each job returns.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace BucketsExample
{
    /// <summary>
    /// A host of the buckets library: it makes its database, seeds it and runs a few jobs.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Fails at once when the variable is unset, before any database is touched.
            var server = Environment.GetEnvironmentVariable("BUCKETS_CONNECTION_STRING")
                ?? throw new InvalidOperationException("Set BUCKETS_CONNECTION_STRING as the README says.");
            using (var connection = new SqlConnection(server))
            {
                connection.Open();
                // Dropping first makes every run start from an empty database; this connection
                // uses whatever database the string itself names.
                new SqlCommand("DROP DATABASE IF EXISTS buckets_example", connection).ExecuteNonQuery();
                new SqlCommand("CREATE DATABASE buckets_example", connection).ExecuteNonQuery();
            }
            // Every key of the server string is kept and only Database is replaced, so host and
            // credentials carry over to the new database.
            var builder = new DbConnectionStringBuilder { ConnectionString = server };
            builder["Database"] = "buckets_example";
            WGDB.ConnectionString = builder.ConnectionString;

            using (var connection = new SqlConnection(WGDB.ConnectionString))
            {
                connection.Open();
                var schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DataAccessLayer", "Schema", "Buckets.sql"));
                // Multiline lets ^ and $ match at each line, so the split falls on lines holding
                // only GO; the match is case-sensitive, so a lowercase go stays inside its batch,
                // and whitespace-only pieces, such as the text after a final GO, are skipped.
                foreach (var batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline).Where(b => b.Trim().Length > 0))
                {
                    // These batches run before BeginTransaction, so the schema stays even when
                    // seeding or a job throws.
                    new SqlCommand(batch, connection).ExecuteNonQuery();
                }

                // Leaving this block without Commit, as when Seed or Run throws, disposes the
                // transaction uncommitted and so rolls back every seeded row.
                using (var transaction = connection.BeginTransaction())
                {
                    Seed(transaction);
                    Run(transaction);
                    transaction.Commit();
                }
            }
        }

        private static void Execute(SqlTransaction transaction, string sql, params object[] values)
        {
            using (var command = new SqlCommand(sql, transaction.Connection, transaction))
            {
                for (var i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        private static void Seed(SqlTransaction transaction)
        {
            // Points go by the player's level and take off the terminal's payout; credit does not.
            foreach (var (id, kFactor, byLevels) in new[] { (1L, true, true), (3L, false, false) })
            {
                Execute(transaction, "INSERT INTO BUCKETS (BU_BUCKET_ID, BU_BUCKET_TYPE, BU_ENABLED, BU_ORDER_ON_REPORTS, BU_VISIBLE_FLAGS, BU_K_FACTOR, BU_LEVEL_FLAGS) VALUES (@p0, @p0, @p1, @p0, @p2, @p3, @p4)",
                        id, true, 1L, kFactor, byLevels);
            }
            // Bucket 1's factors are given for level 1, the level both seeded accounts hold.
            Execute(transaction, "INSERT INTO BUCKET_LEVELS (BUL_BUCKET_ID, BUL_LEVEL_ID, BUL_A_FACTOR, BUL_B_FACTOR) VALUES (@p0, @p1, @p2, @p3)", 1L, 1, 1m, 10m);
            Execute(transaction, "INSERT INTO BUCKET_LEVELS (BUL_BUCKET_ID, BUL_LEVEL_ID, BUL_A_FACTOR, BUL_B_FACTOR) VALUES (@p0, @p1, @p2, @p3)", 3L, 0, 2m, 100m);
            Execute(transaction, "INSERT INTO TERMINALS (TE_TERMINAL_ID, TE_THEORETICAL_PAYOUT) VALUES (@p0, @p1)", 5, 0.9m);
            // Only bucket 1 gets balances: 250 for account 1001, which Run later pays from, and 40
            // for account 1002.
            foreach (var (account, points) in new[] { (1001L, 250m), (1002L, 40m) })
            {
                Execute(transaction, "INSERT INTO ACCOUNTS (AC_ACCOUNT_ID, AC_HOLDER_LEVEL) VALUES (@p0, @p1)", account, 1);
                Execute(transaction, "INSERT INTO CUSTOMER_BUCKET (CBU_CUSTOMER_ID, CBU_BUCKET_ID, CBU_VALUE, CBU_UPDATED) VALUES (@p0, @p1, @p2, @p3)", account, 1L, points, DateTime.Now);
            }
        }

        private static void Run(SqlTransaction transaction)
        {
            var logic = new BucketsController(new ConsoleLogger()).BucketsBusinessLogic;

            // GamingDay is today's opening date formatted as yyyyMMdd and parsed back into a
            // number.
            var change = logic.UpdateCustomerBucket(new UpdateCustomerBucketRequestDto
            {
                AccountId = 1002, BucketId = BucketId.CreditNr, Operation = BucketOperation.Add, Value = 15m,
                UpdateCustomerBucketAmount = true, UpdateCustomerBucketByGamingDay = true,
                GamingDay = int.Parse(Misc_Database.TodayOpening().ToString("yyyyMMdd")),
            }, transaction);
            Console.WriteLine($"Credit of account 1002: {change.OldValue} -> {change.NewValue} (ok: {change.Status})");

            // Visibility 1 is the same value seeded into BU_VISIBLE_FLAGS for both buckets.
            foreach (var bucket in logic.GetBucketsByUser(1001, (BucketVisibility)1, transaction).DataOut)
            {
                Console.WriteLine($"Account 1001, {bucket.Name}: {bucket.StrValue}");
            }

            var won = logic.ComputeWonBuckets(new ComputeWonBucketsRequestDto
            {
                AccountId = 1001, PlaySessionId = 1, CoinInNationalCurrency = 500m,
                TerminalInfo = new TerminalInfoDto { TerminalId = 5, PvPointsMultiplier = 1m },
            }, transaction);
            foreach (var item in won.DataOut.Dict)
            {
                Console.WriteLine($"Session of 500 at terminal 5 earns {item.Value.WonValue} in bucket {item.Key}");
            }

            var movements = 0;
            // InsertOperation and CreatePaymentVoucher write nothing and report success, and the
            // movement callbacks only count their calls, so the printed count is how many
            // movements the payment asked for; CurrentPoints 250 matches the balance seeded for
            // account 1001.
            var payment = logic.CreatePaymentWithPoints(new CreatePaymentWithPointsRequestDto
            {
                AccountId = 1001, Amount = 100m, ProductName = "Dinner", CardData = new CardDataDto { CurrentPoints = (Points)250m },
                InsertOperation = (operation, tx) => 1,
                CreatePaymentVoucher = (voucher, tx) => true,
                CreateMovementsRequest = new CreateMovementsRequestDto
                {
                    Items = new List<CreateMovementsItemDto>(),
                    CreateMovementAccount = (movement, tx) => { movements++; return true; },
                    CreateMovementCashier = (movement, tx) => { movements++; return true; },
                },
            }, transaction);
            // Read through the same transaction, so the uncommitted payment is visible.
            var points = logic.GetBucketListFromAccount(1001, transaction)[BucketId.Points];
            Console.WriteLine($"Paid 100 points: {payment.ErrorMessages.Count} errors, {movements} movements, {points} points left");
        }

        /// <summary>
        /// Prints every message to standard error except those beginning with TRACE, a
        /// case-sensitive test.
        /// </summary>
        private sealed class ConsoleLogger : ILogger
        {
            public void Write(string message)
            {
                if (!message.StartsWith("TRACE"))
                {
                    Console.Error.WriteLine(message);
                }
            }
        }
    }
}
