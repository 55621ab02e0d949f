/*
 * Reads and writes bucket data in SQL Server: bucket definitions, per-profile permissions and
 * limits, each account's balance in CUSTOMER_BUCKET, and its history per gaming day in
 * CUSTOMER_BUCKET_BY_GAMING_DAY. Every public method takes the caller's IDbTransaction, and the
 * caller owns commit and rollback. Methods that build their own SqlCommand cast that transaction
 * to SqlTransaction and run on its connection; the others pass SQL text to the base class helpers.
 * Balance changes go through GetUpdateCustomerBucketSql, which joins fragments from the private
 * builders into one batch whose output parameters report old value, new value and a running row
 * count. UpdateCustomerBucket runs that batch for one account, and BatchUpdateBuckets runs it for
 * each row of a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Buckets.Application.DataAccessLayer.Interfaces;
using System.Data.Common;
using Bralavia.Buckets.Application.DataAccessLayer.Model;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Buckets.Application.Services;
using Bralavia.Buckets.Application.Services.ExtensionsMethods;
using WELVOLIA.Common;
using Bralavia.Logger;
using Bralavia.Buckets.Application.DataAccessLayer.Services;

namespace Bralavia.Buckets.Application.DataAccessLayer.Daos
{
    /// <summary>
    /// Data-access class for buckets. BaseDao supplies ExecuteNonQuery and ExecuteAdapterFill,
    /// which the shorter statements use by passing SQL text and an optional parameter dictionary,
    /// while the longer ones create, bind and run their own SqlCommand on the transaction's
    /// connection.
    /// </summary>
    public class BucketsDao : BaseDao, IBucketsDao
    {
        /// <summary>
        /// Receives Trace calls on entry and exit of most public methods; the messages build JSON
        /// or ToString text of requests and results, and that text is built before each call is
        /// made.
        /// </summary>
        private readonly IExtendedLogger _logger;
        /// <summary>
        /// Turns a filled DataTable into a list of the requested model type. Each query aliases its
        /// columns (Id, BucketName, PermissionAdd and so on) before the table is handed over, so
        /// changing an alias changes the table the converter sees.
        /// </summary>
        private readonly IDataSetConverter _dataSetConverter;

        // The level-points total's balance as the batch leaves it; the total's gaming-day row
        // stores it, as a part's day row stores the part's balance.
        private const string LevelPointsValueSql = "ISNULL((SELECT CBU_VALUE FROM CUSTOMER_BUCKET WHERE CBU_CUSTOMER_ID = @pAccountId AND CBU_BUCKET_ID = @pLevelPoints), 0)";

        /// <summary>
        /// Stores the logger and the converter without null checks, so a missing dependency only
        /// shows up at the first call that uses it.
        /// </summary>
        public BucketsDao(IExtendedLogger logger, IDataSetConverter dataSetConverter)
        {
            _logger = logger;
            _dataSetConverter = dataSetConverter;
        }
        /// <summary>
        /// Returns one entry per BUCKETS row, ordered by id, with Name always NULL and a NULL
        /// expiration-days value turned into 0. The command is attached to the transaction through
        /// casts, so a transaction that is not a SqlTransaction fails with an InvalidCastException
        /// before any query runs.
        /// </summary>
        public IList<BucketDataResponse> GetBucketDataList(IDbTransaction transaction)
        {
            _logger.Trace("Enter BucketsDao.GetBucketDataList()");

            // The casts below read transaction.Connection, so a null transaction is rejected up
            // front with a plain Exception instead of a NullReferenceException further down.
            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }

            using (var _sql_cmd = new SqlCommand(@"SELECT BU_BUCKET_ID AS [Id],
                         NULL AS [Name],
                         CASE WHEN BU_EXPIRATION_DAYS IS NULL THEN 0 ELSE BU_EXPIRATION_DAYS END AS [ExpirationDays],
                         CASE WHEN BU_EXPIRATION_DATE IS NULL THEN '' ELSE BU_EXPIRATION_DATE END AS [ExpirationDate]
                                     FROM BUCKETS
                                     ORDER BY BU_BUCKET_ID", (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                // Fill runs on the transaction's already-open connection, and the single result
                // set of the SELECT lands in Tables[0] of a fresh DataSet.
                SqlDataAdapter _sql_da = new SqlDataAdapter();
                _sql_da.SelectCommand = _sql_cmd;

                DataSet _buckets = new DataSet();
                _sql_da.Fill(_buckets);

                var result = _dataSetConverter.Convert<BucketDataResponse>(_buckets.Tables[0]);                

                _logger.Trace("Leave BucketsDao.GetBucketDataList(). Return: '" + result.ToJson() + "'");
                return result;

            }
        }
        /// <summary>
        /// Deletes every CUSTOMER_BUCKET row whose customer id is 0. The deleted count is only
        /// traced, not returned to the caller.
        /// </summary>
        public void BucketsCustomerIdEmpty(IDbTransaction transaction)
        {
            _logger.Trace("Enter BucketsDao.BucketsCustomerIdEmpty()");

            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }
           
            var strSql = new StringBuilder();

            strSql.AppendLine("   DELETE  FROM CUSTOMER_BUCKET ");
            strSql.AppendLine("    WHERE  CBU_CUSTOMER_ID = 0  ");

            var num_rows_deleted = ExecuteNonQuery(transaction, strSql.ToString());

            _logger.Trace("Leave BucketsDao.BucketsCustomerIdEmpty(). Return: '" + num_rows_deleted.ToString() + "'");            
        }
        /// <summary>
        /// Lists each bucket with the permissions and limits one profile has for it. Buckets the
        /// profile has no BUCKET_LIMITS_PROFILE row for still appear, and ISNULL gives them the
        /// defaults: all three permissions 1 and both limits 0. The two level-points parts,
        /// RankingLevelPointsGenerated and RankingLevelPointsDiscretional, are filtered out, and
        /// rows follow BU_ORDER_ON_REPORTS.
        /// </summary>
        public IList<BucketProfileResponse> GetBucketsByProfile(long profileId, IDbTransaction transaction)
        {
            _logger.Trace($"Enter BucketsDao.GetBucketsByProfile(profileId : '{profileId}')");
            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }
            var strSql = new StringBuilder();

            strSql.AppendLine(@"SELECT BU_BUCKET_ID AS BucketId                                                                          ");
            strSql.AppendLine(@"      , BU_NAME AS BucketName                                                                            ");
            strSql.AppendLine(@"      , BU_BUCKET_TYPE AS BucketType                                                                     ");
            strSql.AppendLine(@"      , BU_ENABLED AS Enabled                                                                            ");
            strSql.AppendLine(@"      , ISNULL(BLP_PERMISSION_ADD, 1) AS PermissionAdd                                                   ");
            strSql.AppendLine(@"      , ISNULL(BLP_PERMISSION_SET, 1) AS PermissionSet                                                   ");
            strSql.AppendLine(@"      , ISNULL(BLP_PERMISSION_SUBTRACT, 1) AS PermissionSubtract                                         ");
            strSql.AppendLine(@"      , ISNULL(BLP_LIMIT_DAY, 0) AS LimitByDay                                                           ");
            strSql.AppendLine(@"      , ISNULL(BLP_LIMIT_PLAYER, 0) AS LimitByPlayer                                                     ");
            strSql.AppendLine(@"FROM BUCKETS                                                                                             ");
            // The profile filter sits in the ON clause, not the WHERE. A missing profile row
            // therefore leaves the bucket in the result with NULL limit columns, which the ISNULL
            // defaults above fill, instead of dropping the bucket.
            strSql.AppendLine(@"LEFT JOIN BUCKET_LIMITS_PROFILE ON BLP_BUCKET_ID = BU_BUCKET_ID AND BLP_PROFILE_ID = @pProfileId         ");
            strSql.AppendLine($@" WHERE BU_BUCKET_ID != @pRankingLevelPointsGenerated AND BU_BUCKET_ID != @pRankingLevelPointsDiscretional");
            strSql.AppendLine(@" ORDER BY BU_ORDER_ON_REPORTS                                                                            ");

            using (var command = new SqlCommand(strSql.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                command.Parameters.Add("@pProfileId", SqlDbType.BigInt).Value = profileId;
                command.Parameters.Add("@pRankingLevelPointsGenerated", SqlDbType.BigInt).Value = (long)BucketId.RankingLevelPointsGenerated;
                command.Parameters.Add("@pRankingLevelPointsDiscretional", SqlDbType.BigInt).Value = (long)BucketId.RankingLevelPointsDiscretional;
                SqlDataAdapter _sql_da = new SqlDataAdapter();

                _sql_da.SelectCommand = command;

                DataSet _buckets = new DataSet();
                _sql_da.Fill(_buckets);

                var result = _dataSetConverter.Convert<BucketProfileResponse>(_buckets.Tables[0]);
                _logger.Trace("Leave BucketsDao.GetBucketsByProfile(). Return: '" + result.ToJson() + "'");
                return result;
            }
        }
        /// <summary>
        /// Reads the name, enabled flag and type of one bucket and returns the first converted row;
        /// the code has no separate branch for an id that matches no row.
        /// </summary>
        public BucketInfoResponse GetBucketInfo(BucketId bucketId, IDbTransaction transaction)
        {
            _logger.Trace($"Enter BucketsDao.GetBucketInfo(bucketId : '{(long)bucketId}')");
            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }

            var sqlText = new StringBuilder();
            sqlText.AppendLine(@"SELECT BU_NAME AS BucketName             ");
            sqlText.AppendLine(@"      , BU_ENABLED AS BucketEnabled       ");
            sqlText.AppendLine(@"      , BU_BUCKET_TYPE AS BucketType      ");
            sqlText.AppendLine(@"FROM BUCKETS                              ");
            sqlText.AppendLine(@"WHERE BU_BUCKET_ID = @pBucketId           ");

            using (var command = new SqlCommand(sqlText.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                command.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = bucketId;

                var _data_set = new DataSet();
                using (SqlDataAdapter _sql_da = new SqlDataAdapter(command))
                {
                    _sql_da.Fill(_data_set);
                    var result = _dataSetConverter.Convert<BucketInfoResponse>(_data_set.Tables[0])[0];
                    _logger.Trace($"Leave BucketsDao.GetBucketsByProfile(). Return: {result.ToString()}");
                    return result;
                }
            }
        }
        /// <summary>
        /// Deletes CUSTOMER_BUCKET rows with a zero or NULL value, except where the account exists
        /// and its AC_LAST_ACTIVITY is more than ten minutes old. In practice, a zero row whose
        /// account was active five minutes ago is deleted, and one whose account was last active
        /// twenty minutes ago is kept. A row with no matching account, or with a NULL last
        /// activity, is deleted because the subquery then finds nothing.
        /// </summary>
        public void BucketsEmpty(IDbTransaction transaction)
        {

            _logger.Trace("Enter BucketsDao.BucketsEmpty()");

            var strSql = new StringBuilder();

            strSql.AppendLine("DELETE FROM CUSTOMER_BUCKET                                               ");
            strSql.AppendLine(" WHERE ISNULL(CBU_VALUE, 0) = 0                                           ");
            strSql.AppendLine("   AND NOT EXISTS (SELECT 1 FROM ACCOUNTS                                 ");
            strSql.AppendLine("                    WHERE AC_ACCOUNT_ID = CBU_CUSTOMER_ID                 ");
            strSql.AppendLine("                      AND AC_LAST_ACTIVITY < DATEADD(MI, -10, GETDATE())) ");

            var num_rows_deleted = ExecuteNonQuery(transaction, strSql.ToString());

            _logger.Trace("Leave BucketsDao.BucketsEmpty(). Return: '" + num_rows_deleted.ToString() + "'");

        }
        /// <summary>
        /// Deletes at most batchSize rows whose value is zero or NULL and returns how many went.
        /// TOP without ORDER BY lets the server choose which rows. A result below batchSize means
        /// fewer matching rows were left; for example, batchSize 1000 with 240 zero rows deletes
        /// 240.
        /// </summary>
        public int BatchBucketsEmpty(int batchSize, IDbTransaction transaction)
        {
            _logger.Trace($"Enter BucketsDao.BatchBucketsEmpty(batchSize : '{batchSize}')");
            var dicParameters = new Dictionary<string, object>
            {
                { "@batchSize", batchSize}
            };
            var strSql = new StringBuilder();

            strSql.AppendLine("     DELETE TOP(@batchSize) FROM CUSTOMER_BUCKET ");
            strSql.AppendLine("     WHERE ISNULL(CBU_VALUE, 0) = 0;             ");

            var num_rows_deleted = ExecuteNonQuery(transaction, strSql.ToString(), parameters: dicParameters);

            _logger.Trace("Leave BucketsDao.BatchBucketsEmpty(). Return: '" + num_rows_deleted.ToString() + "'");
            return num_rows_deleted;
        }

        /// <summary>
        /// Picks balances that have outlived their bucket's expiration. The bucket must have
        /// positive BU_EXPIRATION_DAYS, more days must have passed since CBU_UPDATED than that
        /// setting, and the balance must be positive. With 30 expiration days, a row updated 31
        /// days ago qualifies (31 &gt; 30) and one updated 30 days ago does not. Bucket ids 2, 8
        /// and 9 are left out, unlike in ReadBucketsToExpireAutomatic.
        /// </summary>
        public IList<BucketsToExpireManualResponse> ReadBucketsToExpireManual(int maxRecordsToExpire, IDbTransaction transaction)
        {
            _logger.Trace($"Enter BucketsDao.ReadBucketsToExpireManual(maxRecordsToExpire : '{maxRecordsToExpire}')");
            var strSql = new StringBuilder();

            // The row cap is formatted into the SQL text as a number. Because the list is ordered
            // by customer and then bucket, the cap keeps the lowest customer ids first. A cap of 0
            // returns no rows, and a negative cap makes the statement fail.
            strSql.AppendFormat(" SELECT   TOP {0}  c.CBU_BUCKET_ID AS BucketId          ", maxRecordsToExpire);
            strSql.AppendLine("      ,   c.CBU_CUSTOMER_ID AS CustomerId                                     ");
            strSql.AppendLine("      ,   ROUND(ISNULL(c.CBU_VALUE, 0), 2) AS Value                           ");
            strSql.AppendLine("   FROM   CUSTOMER_BUCKET c                                                   ");
            strSql.AppendLine("   JOIN   BUCKETS b on b.bu_bucket_id = c.cbu_bucket_id                       ");
            strSql.AppendLine("  WHERE   (ISNULL(b.bu_expiration_days, 0) > 0)                               ");
            // DATEDIFF with DAY counts calendar-day boundaries crossed, not 24-hour spans, so a
            // row updated late the previous evening already counts as one day old.
            strSql.AppendLine("    AND   (DATEDIFF(DAY, c.cbu_updated, GETDATE()) > b.bu_expiration_days)    ");
            strSql.AppendLine("    AND   (ISNULL(c.cbu_value, 0) > 0)                                        ");
            strSql.AppendLine("    AND   (c.cbu_bucket_id  NOT IN (2,8,9))                                   ");
            strSql.AppendLine(" ORDER BY c.CBU_CUSTOMER_ID, c.CBU_BUCKET_ID                                  ");

            var dataResult = ExecuteAdapterFill(transaction, strSql.ToString());
            var result = _dataSetConverter.Convert<BucketsToExpireManualResponse>(dataResult.Tables[0]);

            _logger.Trace("Leave BucketsDao.ReadBucketsToExpireManual(). Return: '" + result.ToJson() + "'");
            return result;
        }
        /// <summary>
        /// Same selection as ReadBucketsToExpireManual but without the bucket-id exclusion, so
        /// every bucket with positive expiration days is a candidate. Results come back in the same
        /// BucketsToExpireManualResponse model, capped and ordered the same way.
        /// </summary>
        public IList<BucketsToExpireManualResponse> ReadBucketsToExpireAutomatic(int maxRecordsToExpire, IDbTransaction transaction)
        {
            _logger.Trace($"Enter BucketsDao.ReadBucketsToExpireAutomatic(maxRecordsToExpire : '{maxRecordsToExpire}')");
            var strSql = new StringBuilder();

            strSql.AppendFormat(" SELECT   TOP {0}  c.CBU_BUCKET_ID AS BucketId                              ", maxRecordsToExpire);
            strSql.AppendLine("      ,   c.CBU_CUSTOMER_ID   AS CustomerId                                   ");
            strSql.AppendLine("      ,   ROUND(ISNULL(c.CBU_VALUE, 0), 2)  AS Value                          ");
            strSql.AppendLine("   FROM   CUSTOMER_BUCKET c                                                   ");
            strSql.AppendLine("   JOIN   BUCKETS b on b.bu_bucket_id = c.cbu_bucket_id                       ");
            strSql.AppendLine("  WHERE   (ISNULL(b.bu_expiration_days, 0) > 0)                               ");
            strSql.AppendLine("    AND   (DATEDIFF(DAY, c.cbu_updated, GETDATE()) > b.bu_expiration_days)    ");
            strSql.AppendLine("    AND   (ISNULL(c.cbu_value, 0) > 0)                                        ");
            strSql.AppendLine(" ORDER BY c.CBU_CUSTOMER_ID, c.CBU_BUCKET_ID                                  ");

            var dataResult = ExecuteAdapterFill(transaction, strSql.ToString());
            var result = _dataSetConverter.Convert<BucketsToExpireManualResponse>(dataResult.Tables[0]);

            _logger.Trace("Leave BucketsDao.ReadBucketsToExpireAutomatic(). Return: '" + result.ToJson() + "'");
            return result;
        }


        /// <summary>
        /// Returns true only when both buckets exist with equal BU_K_FACTOR and at least one level
        /// id present in both has matching A and B factors. Levels that differ, or that exist in
        /// only one bucket, do not prevent a true result. Suppose bucket one has level 1 (A 2, B 3)
        /// and level 2 (A 1, B 1), and bucket two has level 1 (A 2, B 3) and level 2 (A 5, B 5).
        /// Level 1 matches, so the result is true.
        /// </summary>
        public bool BucketsHaveSameConfiguration(BucketId bucketId1, BucketId bucketId2, IDbTransaction transaction)
        {

            _logger.Trace($"Enter BucketsDao.BucketsHaveSameConfiguration(bucketId1 : '{bucketId1}', bucketId2 : '{bucketId2}')");
            bool result = false;
            
            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }

            var sb = new StringBuilder();

            sb.AppendLine("                                                            ");
            sb.AppendLine(" DECLARE @RESULT BIT                                        ");
            sb.AppendLine(" SET @RESULT = 0                                            ");
            sb.AppendLine("                                                            ");
            sb.AppendLine("                                                            ");
            sb.AppendLine(" IF EXISTS (SELECT  1                                       ");
            sb.AppendLine("             FROM  BUCKETS BU1                             ");
            sb.AppendLine("                 , BUCKETS BU2                             ");
            sb.AppendLine("             WHERE  BU1.BU_BUCKET_ID = @pBucket_id_1        ");
            sb.AppendLine("               AND  BU2.BU_BUCKET_ID = @pBucket_id_2        ");
            // An equality test against NULL is never true in SQL, so a NULL K factor on either
            // bucket gives false without the levels being compared.
            sb.AppendLine("               AND  BU1.BU_K_FACTOR = BU2.BU_K_FACTOR)      ");
            sb.AppendLine(" BEGIN                                                      ");
            sb.AppendLine("        SELECT   @RESULT = 1                                ");
            sb.AppendLine("          FROM   BUCKET_LEVELS BL1                          ");
            sb.AppendLine("    INNER JOIN   BUCKET_LEVELS BL2                          ");
            sb.AppendLine("            ON   BL1.BUL_BUCKET_ID = @pBucket_id_1          ");
            sb.AppendLine("                 AND BL2.BUL_BUCKET_ID = @pBucket_id_2      ");
            sb.AppendLine("                 AND BL1.BUL_LEVEL_ID = BL2.BUL_LEVEL_ID    ");
            sb.AppendLine("         WHERE   BL1.BUL_A_FACTOR = BL2.BUL_A_FACTOR       ");
            sb.AppendLine("                 AND BL1.BUL_B_FACTOR = BL2.BUL_B_FACTOR   ");
            sb.AppendLine(" END                                                        ");
            // This final SELECT always returns one row, so the reader yields @RESULT, which is 0
            // by default, even when the IF block did not run.
            sb.AppendLine(" SELECT @RESULT AS RESULT                                   ");

            using (var command = new SqlCommand(sb.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                command.Parameters.Add("@pBucket_id_1", SqlDbType.BigInt).Value = (int)bucketId1;
                command.Parameters.Add("@pBucket_id_2", SqlDbType.BigInt).Value = (int)bucketId2;

                using (var sql_reader = command.ExecuteReader())
                {
                    if (sql_reader.Read())
                    {
                        // The BIT column reaches the reader as a bool, so a direct cast is enough;
                        // result keeps false only if no row is read.
                        result = (bool)sql_reader["RESULT"];
                    }
                }
            }

            _logger.Trace("Leave BucketsDao.BucketsHaveSameConfiguration(). Return: '" + result.ToString() + "'");

            return result;
        }

        /// <summary>
        /// Totals the manual bucket movements entered by request.UserId for request.BucketId,
        /// counting only movements whose dbo.Opening(0, ...) value equals that of the current time.
        /// It returns two sums: AmountGrantedDay over all accounts and AmountGrantedPlayer over
        /// request.AccountId only. A null request is rejected before anything is traced.
        /// </summary>
        public GetCurrentAmountGrantedResponse GetCurrentAmountGranted(GetCurrentAmountGrantedRequest request, IDbTransaction transaction)
        {
            if (request == null)
            {
                throw new Exception("BucketsBusinessLogic.GetCurrentAmountGranted(). Null parameter 'request'");
            }

            _logger.Trace("Enter BucketsDao.GetCurrentAmountGranted(request : '" +
                            request.ToString() + "')");
            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }
            var sqlText = new StringBuilder();
            sqlText.AppendLine("SELECT AM_ACCOUNT_ID AS BU_ACCOUNT_ID                                            ");
            // Each manual movement kind covers a range of AM_TYPE values, and the offset from the
            // start of the range is taken as the bucket id. For example, if the add range starts
            // at 100, a type of 105 yields bucket 5 and operation ADD. The same mapping is
            // repeated in the WHERE clause so the bucket filter can use it.
            sqlText.AppendLine("   , CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN AM_TYPE - @pMovementTypeManualAdd       ");
            sqlText.AppendLine("        WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN AM_TYPE - @pMovementTypeManualSub       ");
            sqlText.AppendLine("        WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN AM_TYPE - @pMovementTypeManualSet       ");
            sqlText.AppendLine("        END BU_BUCKET_ID                                                                                                                ");
            sqlText.AppendLine("   , CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN 'ADD'                                   ");
            sqlText.AppendLine("        WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN 'SUB'                                   ");
            sqlText.AppendLine("        WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN 'SET'                                   ");
            sqlText.AppendLine("              END BU_OPERATION                                                                                                                ");
            sqlText.AppendLine("   , SUM(CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN AM_ADD_AMOUNT                       ");
            sqlText.AppendLine("            WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN AM_SUB_AMOUNT                       ");
            // A set movement has no single direction, so its amount is the absolute difference
            // between the add and subtract columns; add 40 with subtract 15 counts as 25.
            sqlText.AppendLine("            WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN ABS(AM_ADD_AMOUNT - AM_SUB_AMOUNT)  ");
            sqlText.AppendLine("            ELSE 0 END) BU_AMOUNT                                                                                                       ");
            sqlText.AppendLine("   , dbo.Opening(0, AM_DATETIME) BU_DATETIME                                                                                               ");
            sqlText.AppendLine("FROM ACCOUNT_MOVEMENTS                                                                                                                        ");
            sqlText.AppendLine("LEFT JOIN ACCOUNT_OPERATIONS ON AO_OPERATION_ID = AM_OPERATION_ID                                                                             ");
            sqlText.AppendLine("WHERE  dbo.Opening(0, AM_DATETIME) = dbo.Opening(0, GETDATE())                                                                                ");
            // Rows are first bounded from the first add type to the last set type. Subtract
            // movements pass this bound only where their range lies inside it, and a type that
            // fits no range reaches the ELSE branch and passes only if AM_TYPE itself equals the
            // bucket id.
            sqlText.AppendLine(" AND AM_TYPE >= @pMovementTypeManualAdd                                                                                                      ");
            sqlText.AppendLine(" AND AM_TYPE <= @pMovementTypeManualSetLast                                                                                                  ");
            // Filtering on AO_USER_ID in the WHERE clause means movements with no
            // ACCOUNT_OPERATIONS row are dropped, even though the join is a LEFT JOIN.
            sqlText.AppendLine(" AND AO_USER_ID = @pUserId                                                                                                                   ");
            sqlText.AppendLine(" AND CASE  WHEN AM_TYPE >= @pMovementTypeManualAdd AND AM_TYPE <= @pMovementTypeManualAddLast THEN AM_TYPE - @pMovementTypeManualAdd         ");
            sqlText.AppendLine("      WHEN AM_TYPE >= @pMovementTypeManualSub AND AM_TYPE <= @pMovementTypeManualSubLast THEN AM_TYPE - @pMovementTypeManualSub         ");
            sqlText.AppendLine("      WHEN AM_TYPE >= @pMovementTypeManualSet AND AM_TYPE <= @pMovementTypeManualSetLast THEN AM_TYPE - @pMovementTypeManualSet         ");
            sqlText.AppendLine("      ELSE AM_TYPE END = @pBucketId                                                                                                     ");
            // Grouping by AM_TYPE gives each bucket and operation kind its own row per account and
            // period; the reader then adds these rows together.
            sqlText.AppendLine("GROUP BY AM_ACCOUNT_ID, dbo.Opening(0, AM_DATETIME), AM_TYPE                                                                                  ");

            using (var command = new SqlCommand(sqlText.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                command.Parameters.Add("@pMovementTypeManualAdd", SqlDbType.BigInt).Value = MovementType.BucketsManualAdd;
                command.Parameters.Add("@pMovementTypeManualAddLast", SqlDbType.BigInt).Value = MovementType.BucketsManualAddLast;
                command.Parameters.Add("@pMovementTypeManualSub", SqlDbType.BigInt).Value = MovementType.BucketsManualSub;
                command.Parameters.Add("@pMovementTypeManualSubLast", SqlDbType.BigInt).Value = MovementType.BucketsManualSubLast;
                command.Parameters.Add("@pMovementTypeManualSet", SqlDbType.BigInt).Value = MovementType.BucketsManualSet;
                command.Parameters.Add("@pMovementTypeManualSetLast", SqlDbType.BigInt).Value = MovementType.BucketsManualSetLast;
                command.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = request.UserId;
                command.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = request.BucketId;

                GetCurrentAmountGrantedResponse currentAmountGranted = new GetCurrentAmountGrantedResponse();
                using (var sql_reader = command.ExecuteReader())
                {
                    // Every group counts toward the day total; the player total only takes the
                    // groups that belong to request.AccountId.
                    while (sql_reader.Read())
                    {
                        // Rows with a NULL amount or a NULL account are skipped rather than
                        // counted as 0.
                        if (sql_reader["BU_AMOUNT"] != DBNull.Value && sql_reader["BU_ACCOUNT_ID"] != DBNull.Value)
                        {
                            currentAmountGranted.AmountGrantedDay += Convert.ToDecimal(sql_reader["BU_AMOUNT"]);
                            // The ternary adds to AmountGrantedPlayer only when the group's
                            // account matches. For example, groups of 50 for account 7 and 30 for
                            // account 9, with request.AccountId 7, give a day total of 80 and a
                            // player total of 50.
                            currentAmountGranted.AmountGrantedPlayer = ((long)sql_reader["BU_ACCOUNT_ID"] == request.AccountId)? currentAmountGranted.AmountGrantedPlayer += Convert.ToDecimal(sql_reader["BU_AMOUNT"]) : currentAmountGranted.AmountGrantedPlayer;
                        }
                    }
                }

                _logger.Trace("Leave BucketsDao.GetCurrentAmountGranted(). Return: '" + currentAmountGranted.ToString() + "'");

                return currentAmountGranted;
            }

        }

        /// <summary>
        /// Upserts one BUCKET_LIMITS_PROFILE row per entry of request.ListBucketProfile, keyed by
        /// that entry's own bucket and profile ids. An existing row gets its three permissions,
        /// both limits and BLP_DATETIME overwritten, and a missing row is inserted with the same
        /// values. An empty list runs no SQL. The affected-row total is only traced.
        /// </summary>
        public void UpdateBucketByProfile(UpdateBucketByProfileRequest request, IDbTransaction transaction)
        {
            if (request == null)
            {
                throw new Exception("BucketsBusinessLogic.UpdateBucketByProfile(). Null parameter 'request'");
            }

            _logger.Trace("Enter BucketsDao.UpdateBucketByProfile(request : '" +
                            request.ToString() + "')");
            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }

            var sbCommand = new StringBuilder();

            // The IF EXISTS check picks between UPDATE and INSERT, so the same call works whether
            // or not the bucket and profile pair already has a row.
            sbCommand.AppendLine("IF EXISTS(SELECT 1                                      ");
            sbCommand.AppendLine("					FROM BUCKET_LIMITS_PROFILE                    ");
            sbCommand.AppendLine("					WHERE BLP_BUCKET_ID = @pBucketId              ");
            sbCommand.AppendLine("						AND BLP_PROFILE_ID = @pProfileId)           ");
            sbCommand.AppendLine("	BEGIN                                                 ");
            sbCommand.AppendLine("		UPDATE	BUCKET_LIMITS_PROFILE                       ");
            sbCommand.AppendLine("		SET	BLP_PERMISSION_ADD = @pPermissionAdd            ");
            sbCommand.AppendLine("			,	BLP_PERMISSION_SET = @pPermissionSet            ");
            sbCommand.AppendLine("			,	BLP_PERMISSION_SUBTRACT = @pPermissionSubtract  ");
            sbCommand.AppendLine("			,	BLP_LIMIT_DAY = @pLimitDay                      ");
            sbCommand.AppendLine("			,	BLP_LIMIT_PLAYER = @pLimitPlayer                ");
            sbCommand.AppendLine("			,	BLP_DATETIME = GETDATE()                        ");
            sbCommand.AppendLine("		WHERE BLP_BUCKET_ID = @pBucketId                    ");
            sbCommand.AppendLine("			AND BLP_PROFILE_ID = @pProfileId                  ");
            sbCommand.AppendLine("	END                                                   ");
            sbCommand.AppendLine("ELSE                                                    ");
            sbCommand.AppendLine("	BEGIN                                                 ");
            sbCommand.AppendLine("		INSERT INTO BUCKET_LIMITS_PROFILE                   ");
            sbCommand.AppendLine("								(	BLP_BUCKET_ID                         ");
            sbCommand.AppendLine("								,	BLP_PROFILE_ID                        ");
            sbCommand.AppendLine("								,	BLP_PERMISSION_ADD                    ");
            sbCommand.AppendLine("								,	BLP_PERMISSION_SET                    ");
            sbCommand.AppendLine("								,	BLP_PERMISSION_SUBTRACT               ");
            sbCommand.AppendLine("								,	BLP_LIMIT_DAY                         ");
            sbCommand.AppendLine("								,	BLP_LIMIT_PLAYER                      ");
            sbCommand.AppendLine("								,	BLP_DATETIME                          ");
            sbCommand.AppendLine("								)                                       ");
            sbCommand.AppendLine("		VALUES	(	@pBucketId                                ");
            sbCommand.AppendLine("						,	@pProfileId	                              ");
            sbCommand.AppendLine("						,	@pPermissionAdd                           ");
            sbCommand.AppendLine("						,	@pPermissionSet                           ");
            sbCommand.AppendLine("						,	@pPermissionSubtract                      ");
            sbCommand.AppendLine("						,	@pLimitDay                                ");
            sbCommand.AppendLine("						,	@pLimitPlayer                             ");
            sbCommand.AppendLine("						, GETDATE()                                 ");
            sbCommand.AppendLine("						)                                           ");
            sbCommand.AppendLine("	END                                                   ");

            int numRecords = 0;
            foreach (BucketProfileRequest bucketProfile in request.ListBucketProfile)
            {
                // A new SqlCommand is built for each entry so each entry's parameters stay
                // separate; the SQL text is the same every time.
                using (var sql_command = new SqlCommand(sbCommand.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
                {
                    sql_command.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = bucketProfile.BucketId;
                    sql_command.Parameters.Add("@pProfileId", SqlDbType.BigInt).Value = bucketProfile.ProfileId;
                    sql_command.Parameters.Add("@pPermissionAdd", SqlDbType.Bit).Value = bucketProfile.PermissionAdd;
                    sql_command.Parameters.Add("@pPermissionSet", SqlDbType.Bit).Value = bucketProfile.PermissionSet;
                    sql_command.Parameters.Add("@pPermissionSubtract", SqlDbType.Bit).Value = bucketProfile.PermissionSubtract;
                    // Limits are bound as Money, so they keep at most four decimal places on the
                    // server.
                    sql_command.Parameters.Add("@pLimitDay", SqlDbType.Money).Value = bucketProfile.LimitByDay;
                    sql_command.Parameters.Add("@pLimitPlayer", SqlDbType.Money).Value = bucketProfile.LimitByPlayer;

                    numRecords += sql_command.ExecuteNonQuery();
                }
            }

            _logger.Trace("Leave BucketsDao.UpdateBucketByProfile(). Return: '" + numRecords.ToString() + "'");
        }

        /// <summary>
        /// Returns BU_BUCKET_TYPE for the bucket, or 0 when no row has that id. The value is read
        /// through ToString and Convert.ToInt64, so a NULL type becomes an empty string and raises
        /// a FormatException.
        /// </summary>
        public long GetBucketType(long bucketId, IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }
            var strSql = new StringBuilder();
            strSql.AppendLine("SELECT  BU_BUCKET_TYPE                                  ");
            strSql.AppendLine("  FROM  BUCKETS                                         ");
            strSql.AppendLine(" WHERE  BU_BUCKET_ID = @pBucketId                       ");

            // The command object only holds the SQL text. The query itself runs through
            // ExecuteAdapterFill, with the id passed in a parameter dictionary.
            using (var command = new SqlCommand(strSql.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("@pBucketId", bucketId);
                var _data = ExecuteAdapterFill(transaction, command.CommandText, parameters: parameters);
                if (_data.Tables[0].Rows.Count > 0)
                {
                    return Convert.ToInt64(_data.Tables[0].Rows[0]["BU_BUCKET_TYPE"].ToString());
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns bucket ids in report order. Depending on the two request flags, it can limit the
        /// list to enabled buckets and can leave out bucket id 8. A null request is rejected before
        /// the null-transaction check.
        /// </summary>
        public IList<long> GetBucketsId(GetBucketsIdRequest request, IDbTransaction transaction)
        {
            if (request == null)
            {
                throw new Exception("BucketsFormDao.GetBucketsId(). Null parameter 'request'");
            }

            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }

            _logger.Trace("Enter BucketsFormDao.GetBucketsId(request : '" +
                                request.ToString() + "')");

            var strSql = new StringBuilder();
            List<long> _list = new List<long>();

            strSql.AppendLine("SELECT BU_BUCKET_ID                                           ");
            strSql.AppendLine("  FROM BUCKETS                                                ");
            // The WHERE clause is assembled from pieces. OnlyEnabledBuckets with
            // IncludeBucketSubsetLevel gives WHERE BU_ENABLED = 1. OnlyEnabledBuckets without
            // IncludeBucketSubsetLevel gives WHERE BU_ENABLED = 1 AND (BU_BUCKET_ID <> 8). With
            // only IncludeBucketSubsetLevel off, the clause is WHERE (BU_BUCKET_ID <> 8). With
            // OnlyEnabledBuckets off and IncludeBucketSubsetLevel on, no WHERE is added at all.
            if (request.OnlyEnabledBuckets || !request.IncludeBucketSubsetLevel)
            {
                strSql.AppendLine("  WHERE                                                     ");
            }
            if (request.OnlyEnabledBuckets)
            {
                strSql.AppendLine("  BU_ENABLED = 1                                            ");
                // AND is written only when the id condition follows, so the enabled-only case
                // never ends with a dangling AND.
                if (!request.IncludeBucketSubsetLevel)
                {
                    strSql.AppendLine("  AND                                                     ");
                }
            }
            if (!request.IncludeBucketSubsetLevel)
            {
                strSql.AppendLine("  (BU_BUCKET_ID <> 8)                                       ");
            }
            strSql.AppendLine("  ORDER BY BU_ORDER_ON_REPORTS                                ");

            using (var command = new SqlCommand(strSql.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                var _data = ExecuteAdapterFill(transaction, command.CommandText);
                // Each id is read back through ToString and Convert.ToInt64, so any numeric column
                // type converts, and rows keep the report order of the query.
                for (int i = 0; i < _data.Tables[0].Rows.Count; i++)
                {
                    _list.Add(Convert.ToInt64(_data.Tables[0].Rows[i]["BU_BUCKET_ID"].ToString()));

                }

            }

            _logger.Trace("Leave BucketsFormDao.GetBucketsId(). Return: '" + _list.ToJson() + "'");
            return _list;
        }

        /// <summary>
        /// Lists the enabled buckets visible on the given terminal, each with the account's balance
        /// rounded to two decimals. The account filter sits in the LEFT JOIN's ON clause, so a
        /// bucket the account has no row for still appears with VALUE 0. StrValue is always a
        /// single space.
        /// </summary>
        public IList<GetBucketsByUserResponse> GetBucketsByUser(long accountId, int terminal, IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }
            _logger.Trace("Enter BucketsFormDao.GetBucketsByUser( \r\n         accountId : '" +
                                    accountId.ToString() + "', terminal: " + terminal.ToString() + ")");

            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("SELECT BU_NAME AS Name                        ");
            _sb.AppendLine("     , ROUND(ISNULL(CBU_VALUE,0), 2) AS VALUE ");
            _sb.AppendLine("     , BU_BUCKET_ID AS BucketId               ");
            _sb.AppendLine("     , ' ' AS StrValue           ");
            _sb.AppendLine("     , BU_BUCKET_TYPE as BucketType           ");
            _sb.AppendLine("  FROM BUCKETS                                ");
            _sb.AppendLine("LEFT JOIN CUSTOMER_BUCKET                     ");
            _sb.AppendLine("       ON BU_BUCKET_ID = CBU_BUCKET_ID        ");
            _sb.AppendLine("      AND CBU_CUSTOMER_ID = @pAccountId       ");
            _sb.AppendLine("    WHERE BU_ENABLED = 1                      ");
            // BU_VISIBLE_FLAGS is tested as a bit mask against terminal. With flags 6 (binary
            // 110), a terminal of 2 shares a bit and sees the bucket, while a terminal of 1 does
            // not. A terminal of 0 hides every bucket.
            _sb.AppendLine("    AND   BU_VISIBLE_FLAGS & @pTerminal != 0  ");
            _sb.AppendLine("  ORDER BY BU_ORDER_ON_REPORTS                ");

            using (var command = new SqlCommand(_sb.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
                command.Parameters.Add("@pTerminal", SqlDbType.BigInt).Value = terminal;

                SqlDataAdapter _sql_da = new SqlDataAdapter();
                _sql_da.SelectCommand = command;
                DataSet _buckets = new DataSet();
                _sql_da.Fill(_buckets);
                var result = _dataSetConverter.Convert<GetBucketsByUserResponse>(_buckets.Tables[0]);
                _logger.Trace("Leave BucketsFormDao.GetBucketsByUser(). Return: '" + result.ToJson()
                                        + "'");
                return result;
            }
        }

        /// <summary>
        /// Returns whether a BUCKETS row with this id exists: the result is the reader's first
        /// Read, and the selected name column is never read.
        /// </summary>
        public bool GetBucketName(BucketId bucketId, IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new Exception("transaction cannot be null");
            }
            _logger.Trace($"Enter BucketsFormDao.GetBucketName(bucketId : '{(long)bucketId}')");

            bool result = false;

            var strSql = new StringBuilder();

            strSql.AppendLine(" SELECT ISNULL(BU_NAME, 'BUCKET ' + CONVERT(NVARCHAR, BU_BUCKET_ID)) AS BU_NAME ");
            strSql.AppendLine(" FROM   BUCKETS                                                                 ");
            strSql.AppendLine(" WHERE  BU_BUCKET_ID = @pBucketId                                               ");

            using (var sql_command = new SqlCommand(strSql.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                sql_command.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = bucketId;
                using (var sql_reader = sql_command.ExecuteReader())
                {
                    result = sql_reader.Read();
                }
            }

            _logger.Trace($"Leave BucketsFormDao.GetBucketName(). Return: {result.ToString()}");

            return result;
        }

        /// <summary>
        /// Applies one balance operation to one account's bucket in a single SQL batch and reports
        /// the old value, new value and a status. UpdateCustomerBucketAmount controls whether the
        /// balance row is included, and UpdateCustomerBucketByGamingDay controls whether the day
        /// row is. For the two level-points parts, the RankingLevelPoints total is also rebuilt
        /// unless ForceNotUpdateLevelPoints is set. The status compares the rows the batch counted
        /// with the parts requested, and can also compare the old value with InitialValue.
        /// </summary>
        public BucketsUpdateResponse UpdateCustomerBucket(UpdateCustomerBucketRequest request, IDbTransaction transaction)
        {
            if (request == null)
            {
                throw new Exception("request cannot be null");
            }

            BucketsUpdateResponse updateResult = new BucketsUpdateResponse();
            int gamingDay = request.GamingDay;
            long rows_affected = 0;
            long numRows = 0;

            #region Initialize output vars
            updateResult.Status = false;
            #endregion

            // True only for RankingLevelPointsDiscretional or RankingLevelPointsGenerated when
            // ForceNotUpdateLevelPoints is not set. The batch then also writes the
            // RankingLevelPoints total after the part changes.
            bool updateLevelPoints = ((request.BucketId == BucketId.RankingLevelPointsDiscretional ||
                                      request.BucketId == BucketId.RankingLevelPointsGenerated ) &&
                                      !request.ForceNotUpdateLevelPoints);

            StringBuilder sb = GetUpdateCustomerBucketSql(request.Operation, request.UpdateCustomerBucketAmount,
                                                          request.UpdateCustomerBucketByGamingDay,
                                                          updateLevelPoints);
            // numRows is the count the batch is expected to leave in @pRowsAffected, one per
            // enabled part: 2 with both flags set, 1 with only one. Level-points statements never
            // add to @pRowsAffected, so they do not change this expectation.
            if (request.UpdateCustomerBucketAmount) 
            {
                numRows++;
            }

            if (request.UpdateCustomerBucketByGamingDay)
            {
                numRows++;
            }

            // This cast has no null check of its own; a null transaction fails when its Connection
            // is read on the next line.
            SqlTransaction sqlTransaction = (SqlTransaction)transaction;

            using (SqlCommand cmd = new SqlCommand(sb.ToString(), sqlTransaction.Connection, sqlTransaction))
            {
                if (request.UpdateCustomerBucketByGamingDay)
                {
                    // @pGamingDay is bound only when the day-row SQL is included, since only that
                    // SQL refers to it.
                    cmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = gamingDay;
                }
                cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = request.AccountId;
                cmd.Parameters.Add("@pBucketId", SqlDbType.Int).Value = request.BucketId;
                cmd.Parameters.Add("@pOperationAmount", SqlDbType.Money).Value = request.Value;
                // The three level-points ids are always bound; when the batch has no level-points
                // statements, they are simply not used.
                cmd.Parameters.Add("@pLevelPoints", SqlDbType.Int).Value = BucketId.RankingLevelPoints;
                cmd.Parameters.Add("@pLevelPoints_Generated", SqlDbType.Int).Value = BucketId.RankingLevelPointsGenerated;
                cmd.Parameters.Add("@pLevelPoints_Discretional", SqlDbType.Int).Value = BucketId.RankingLevelPointsDiscretional;

                // The three output parameters carry the running row count and the balance before
                // and after the change. The SQL sets each of them to 0 before doing anything else.
                SqlParameter rowsAffectedParam = cmd.Parameters.Add("@pRowsAffected", SqlDbType.BigInt);
                rowsAffectedParam.Direction = ParameterDirection.Output;

                SqlParameter oldValueParam = cmd.Parameters.Add("@pCustomerBucketOldValue", SqlDbType.Money);
                oldValueParam.Direction = ParameterDirection.Output;

                SqlParameter newValueParam = cmd.Parameters.Add("@pCustomerBucketNewValue", SqlDbType.Money);
                newValueParam.Direction = ParameterDirection.Output;

                cmd.ExecuteNonQuery();

                if (rowsAffectedParam.Value != DBNull.Value)
                {
                    rows_affected = (long)rowsAffectedParam.Value;
                }

                if (oldValueParam.Value != DBNull.Value)
                {
                    updateResult.OldValue = (decimal)oldValueParam.Value;
                }

                if (newValueParam.Value != DBNull.Value)
                {
                    updateResult.NewValue = (decimal)newValueParam.Value;
                }

                // When InitialValue is given, the old balance read by the batch must equal it.
                // With ParamBuckets false, the method returns here with Status showing whether
                // they matched, and the row-count check below is skipped. With ParamBuckets true,
                // a mismatch only sets LogMessage and the method goes on.
                if (request.InitialValue != null)
                {
                    updateResult.Status = (updateResult.OldValue == request.InitialValue);

                    if (!updateResult.Status)
                    {
                        updateResult.LogMessage = string.Format(@"Trx_UpdateAccountBalance.UpdateCustomerBucket:
                  AccountId={0}, OldValue={1}, InitialValue={2}", request.AccountId, updateResult.OldValue, request.InitialValue);
                    }

                    if (!request.ParamBuckets) { return updateResult; }

                    updateResult.Status = request.ParamBuckets;
                }

                // Status becomes the result of the row-count check, replacing any earlier value.
                // With both parts on, the balance UPDATE or INSERT counts 1 and the day-row UPDATE
                // or INSERT counts 1, so 2 equals 2 and Status is true. On a mismatch, LogMessage
                // records both numbers, and with ParamBuckets true Status is set back to true.
                updateResult.Status = (rows_affected == numRows);
                if (!updateResult.Status)
                {
                    updateResult.LogMessage = string.Format(@"Trx_UpdateAccountBalance.UpdateCustomerBucket: AccountId={0},
              _rows_affected={1}, _num_rows_to_control={2}", request.AccountId,
                      rows_affected, numRows);
                    if (!request.ParamBuckets) { return updateResult; }

                    updateResult.Status = request.ParamBuckets;
                }
            }

            return updateResult;
        }

        /// <summary>
        /// Builds the whole batch in a fixed order: reset the outputs, read the old balance, change
        /// the balance, rebuild the level-points total, read the new balance, write the part's day
        /// row, and then write the total's day row. The order matters: the total's sum must see the
        /// changed part, and the day-row SQL needs both old and new values. When the amount part is
        /// included, an operation the amount builder does not know throws while the text is being
        /// built, so nothing reaches the server.
        /// </summary>
        private StringBuilder GetUpdateCustomerBucketSql(BucketOperation operation,
                                                         bool updateCustomerBucketAmount,
                                                         bool updateCustomerBucketByGamingDay,
                                                         bool updateLevelPoints)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(" SET @pCustomerBucketOldValue = 0;                                   ");
            sb.AppendLine(" SET @pCustomerBucketNewValue = 0;                                   ");
            sb.AppendLine(" SET @pRowsAffected = 0;                                             ");
            sb.AppendLine("                                                                     ");
            // If the account has no row for the bucket, this SELECT assigns nothing and the old
            // value stays 0. The old value is rounded to two decimals here; the new value read
            // later is not rounded.
            sb.AppendLine(" SELECT   @pCustomerBucketOldValue = ROUND(ISNULL(CBU_VALUE, 0), 2)  ");
            sb.AppendLine("   FROM   CUSTOMER_BUCKET                                            ");
            sb.AppendLine("  WHERE   CBU_CUSTOMER_ID = @pAccountId                              ");
            sb.AppendLine("    AND   CBU_BUCKET_ID = @pBucketId;                                ");
            sb.AppendLine("                                                                     ");

            if (updateCustomerBucketAmount)
            {
                sb.Append(GetUpdateCustomerBucketAmountSql(operation, false));
                sb.AppendLine("                                                                 ");
                if (updateLevelPoints)
                {
                    sb.Append(GetUpdateCustomerBucketAmountSql(operation, true));
                    sb.AppendLine("                                                             ");
                }
            }

            // This read comes after the change, or simply reads the untouched balance when the
            // amount part is off, so the day-row SQL can take the difference from the old value.
            sb.AppendLine(" SELECT   @pCustomerBucketNewValue = ISNULL(CBU_VALUE, 0)    ");
            sb.AppendLine("   FROM   CUSTOMER_BUCKET                                    ");
            sb.AppendLine("  WHERE   CBU_CUSTOMER_ID = @pAccountId                      ");
            sb.AppendLine("    AND   CBU_BUCKET_ID = @pBucketId                         ");
            sb.AppendLine("                                                             ");

            // updateCustomerBucketAmount is passed on so the day-row SQL knows whether to keep the
            // old value read above or to reload it from the latest day row.
            if (updateCustomerBucketByGamingDay)
            {
                sb.Append(GetUpdateCustomerBucketByGamingDaySql(operation, updateCustomerBucketAmount, false));
                sb.AppendLine("                                                                         ");
                if (updateLevelPoints)
                {
                    sb.Append(GetUpdateCustomerBucketByGamingDaySql(operation, updateCustomerBucketAmount, true));
                    sb.AppendLine("                                                                         ");
                }
            }

            return sb;
        }

        /// <summary>
        /// Emits an IF EXISTS / UPDATE / ELSE INSERT for one CUSTOMER_BUCKET row. For a part
        /// (updateLevelPoints false), the SET expression or inserted value follows the operation.
        /// For the level-points total, both branches write the sum of the account's generated and
        /// discretional balances; 120 and 30 give 150.
        /// </summary>
        private StringBuilder GetUpdateCustomerBucketAmountSql(BucketOperation operation, bool updateLevelPoints)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(" IF (EXISTS (SELECT CBU_VALUE                                        ");
            sb.AppendLine("               FROM CUSTOMER_BUCKET                                  ");
            sb.AppendLine("              WHERE CBU_CUSTOMER_ID = @pAccountId                    ");
            if (updateLevelPoints)
            {
                sb.AppendLine("                AND CBU_BUCKET_ID   = @pLevelPoints))                ");
            }
            else
            {
                sb.AppendLine("                AND CBU_BUCKET_ID   = @pBucketId))                ");
            }
            sb.AppendLine(" BEGIN                                                                ");
            sb.AppendLine("      UPDATE CUSTOMER_BUCKET                                          ");
            if (updateLevelPoints)
            {
                sb.AppendLine("      SET   CBU_VALUE = ( SELECT   SUM(CBU_VALUE)         ");
                sb.AppendLine("                          FROM   CUSTOMER_BUCKET          ");
                sb.AppendLine("                          WHERE CBU_CUSTOMER_ID = @pAccountId                                              ");
                sb.AppendLine("                           AND   CBU_BUCKET_ID IN (@pLevelPoints_Generated, @pLevelPoints_Discretional))   ");
            }
            else
            {
                // Rules for an existing row: Add and SaleChips add the amount, Sub and
                // PurchaseChips subtract it, Set and AddDecrement overwrite the balance with it,
                // and SubIncrement subtracts but never goes below 0 (balance 10 with amount 25
                // gives 0). ISNULL treats a NULL balance as 0.
                switch (operation)
                {
                    case BucketOperation.Add:
                    case BucketOperation.SaleChips:
                        sb.AppendLine("      SET CBU_VALUE = (ISNULL(CBU_VALUE, 0) + @pOperationAmount)  ");
                        break;

                    case BucketOperation.Sub:
                    case BucketOperation.PurchaseChips:
                        sb.AppendLine("      SET CBU_VALUE = (ISNULL(CBU_VALUE, 0) - @pOperationAmount)  ");
                        break;

                    case BucketOperation.Set:
                    case BucketOperation.AddDecrement:
                        sb.AppendLine("      SET CBU_VALUE = @pOperationAmount                           ");
                        break;

                    case BucketOperation.SubIncrement:
                        sb.AppendLine("      SET CBU_VALUE = CASE WHEN (ISNULL(CBU_VALUE, 0) - @pOperationAmount > 0) THEN ");
                        sb.AppendLine("                                (ISNULL(CBU_VALUE, 0) - @pOperationAmount)          ");
                        sb.AppendLine("                           ELSE                                                     ");
                        sb.AppendLine("                               0                                                    ");
                        sb.AppendLine("                      END                                                           ");
                        break;

                    default:
                        throw new Exception(" UpdateBucketAmount. Invalid Operation value ");
                }
            }
            // CBU_UPDATED is refreshed on every change, and ReadBucketsToExpireManual and
            // ReadBucketsToExpireAutomatic measure expiry from this column.
            sb.AppendLine("           , CBU_UPDATED = GetDate()                    ");
            sb.AppendLine("      WHERE CBU_CUSTOMER_ID = @pAccountId                 ");
            if (updateLevelPoints)
            {
                sb.AppendLine("        AND CBU_BUCKET_ID = @pLevelPoints;              ");
            }
            else
            {
                sb.AppendLine("        AND CBU_BUCKET_ID = @pBucketId;                 ");
            }
            sb.AppendLine(" END                                                      ");
            sb.AppendLine(" ELSE                                                     ");
            sb.AppendLine(" BEGIN                                                    ");
            sb.AppendLine("      INSERT INTO CUSTOMER_BUCKET                         ");
            sb.AppendLine("      (                                                   ");
            sb.AppendLine("            CBU_CUSTOMER_ID                               ");
            sb.AppendLine("          , CBU_BUCKET_ID                                 ");
            sb.AppendLine("          , CBU_VALUE                                     ");
            sb.AppendLine("          , CBU_UPDATED                                   ");
            sb.AppendLine("      )                                                   ");
            sb.AppendLine("      VALUES                                              ");
            sb.AppendLine("      (                                                   ");
            sb.AppendLine("            @pAccountId                                   ");
            if (updateLevelPoints)
            {
                sb.AppendLine("          , @pLevelPoints                                 ");
                sb.AppendLine("          , ( SELECT   SUM(CBU_VALUE)                     ");
                sb.AppendLine("                          FROM   CUSTOMER_BUCKET          ");
                sb.AppendLine("                          WHERE CBU_CUSTOMER_ID = @pAccountId                                              ");
                sb.AppendLine("                           AND   CBU_BUCKET_ID IN (@pLevelPoints_Generated, @pLevelPoints_Discretional))   ");
            }
            else
            {
                sb.AppendLine("          , @pBucketId                                    ");
                // A new row has no earlier balance, so the insert mirrors the update as if
                // starting from 0. Sub and PurchaseChips store the negated amount, SubIncrement
                // stores 0 because the clamp would give 0, and the other operations store the
                // amount.
                switch (operation)
                {
                    case BucketOperation.Add:
                    case BucketOperation.Set:
                    case BucketOperation.SaleChips:
                    case BucketOperation.AddDecrement:
                        sb.AppendLine("       , @pOperationAmount                            ");
                        break;

                    case BucketOperation.Sub:
                    case BucketOperation.PurchaseChips:
                        sb.AppendLine("       , @pOperationAmount * (-1)                     ");
                        break;

                    case BucketOperation.SubIncrement:
                        sb.AppendLine("       ,0                                             ");
                        break;

                    default:
                        throw new Exception(" InsertBucketAmount. Invalid Operation value     ");
                }
            }
            sb.AppendLine("          , GetDate()                                     ");
            sb.AppendLine("      );                                                  ");
            sb.AppendLine(" END                                                      ");
            sb.AppendLine("                                                          ");

            // Only the part's statement is counted. @@ROWCOUNT here reflects whichever of the
            // UPDATE or INSERT ran, which is 1 when a single row matches. The total's statement is
            // left out so numRows in UpdateCustomerBucket stays one per part.
            if (!updateLevelPoints)
            {
                sb.AppendLine(" SET @pRowsAffected = @pRowsAffected + @@ROWCOUNT;        ");
            }

            return sb;
        }


        private StringBuilder GetUpdateCustomerBucketByGamingDaySql(BucketOperation operation,
                                                                    bool updateCustomerBucketAmount,
                                                                    bool updateLevelPoints)
        {
            StringBuilder sb = new StringBuilder();
            // @AddValue and @SubValue are declared only in the part's fragment. The total's
            // fragment comes later in the same batch and reuses these variables, so it cannot be
            // emitted without the part's fragment before it.
            if (!updateLevelPoints)
            {
                sb.AppendLine(" DECLARE @AddValue money;                                            ");
                sb.AppendLine(" DECLARE @SubValue money;                                            ");
                sb.AppendLine(" SET @AddValue = 0;                                                  ");
                sb.AppendLine(" SET @SubValue = 0;                                                  ");
                sb.AppendLine("                                                                     ");
            }

            // Without the amount part, the old value is reloaded from this bucket's most recent
            // day row. For example, a latest day row of 40 and a current balance of 55 give an
            // added amount of 15. With no day row at all, the SELECT assigns nothing, so the
            // balance read at the start of the batch stays and the difference is 0.
            if (!updateCustomerBucketAmount)
            {
                sb.AppendLine(" SELECT TOP 1 @pCustomerBucketOldValue = ISNULL(CBUD_VALUE, 0)       ");
                sb.AppendLine("   FROM CUSTOMER_BUCKET_BY_GAMING_DAY                                ");
                sb.AppendLine("  WHERE CBUD_CUSTOMER_ID = @pAccountId                               ");
                if (updateLevelPoints)
                {
                    sb.AppendLine("    AND CBUD_BUCKET_ID = @pLevelPoints                              ");
                }
                else
                {
                    sb.AppendLine("    AND CBUD_BUCKET_ID = @pBucketId                                ");
                }
                sb.AppendLine("  ORDER BY CBUD_GAMING_DAY DESC;                                     ");

            }
            sb.AppendLine("                                                                       ");
            // The change is split by direction: old 100 and new 70 give @AddValue 0 and @SubValue
            // 30, while old 70 and new 100 give 30 and 0. The total's fragment runs the same split
            // on the same variables.
            sb.AppendLine(" IF (@pCustomerBucketNewValue >= @pCustomerBucketOldValue)             ");
            sb.AppendLine(" BEGIN                                                                 ");
            sb.AppendLine("     SET @AddValue = (@pCustomerBucketNewValue - @pCustomerBucketOldValue); ");
            sb.AppendLine("     SET @SubValue = 0;                                                ");
            sb.AppendLine(" END                                                                   ");
            sb.AppendLine(" ELSE                                                                  ");
            sb.AppendLine(" BEGIN                                                                 ");
            sb.AppendLine("     SET @AddValue = 0;                                                ");
            sb.AppendLine("     SET @SubValue = (@pCustomerBucketOldValue - @pCustomerBucketNewValue); ");
            sb.AppendLine(" END                                                                   ");

            sb.AppendLine(" IF ( EXISTS(SELECT 1                                                  ");
            sb.AppendLine("              FROM CUSTOMER_BUCKET_BY_GAMING_DAY                       ");
            sb.AppendLine("              WHERE CBUD_CUSTOMER_ID = @pAccountId                     ");
            if (updateLevelPoints)
            {
                sb.AppendLine("                AND CBUD_BUCKET_ID = @pLevelPoints                   ");
            }
            else
            {
                sb.AppendLine("                AND CBUD_BUCKET_ID = @pBucketId                      ");
            }
            sb.AppendLine("                AND CBUD_GAMING_DAY = @pGamingDay))                    ");
            sb.AppendLine(" BEGIN                                                                 ");
            sb.AppendLine("     UPDATE CUSTOMER_BUCKET_BY_GAMING_DAY                              ");
            // CBUD_VALUE is overwritten with the balance as the batch leaves it: the part's new
            // value, or the total's balance through LevelPointsValueSql. The added and subtracted
            // columns accumulate across the day instead.
            sb.AppendLine("     SET CBUD_VALUE = " + (updateLevelPoints ? LevelPointsValueSql : "@pCustomerBucketNewValue"));
            sb.AppendLine("       , CBUD_VALUE_ADDED = ISNULL(CBUD_VALUE_ADDED, 0) + @AddValue    ");
            sb.AppendLine("       , CBUD_VALUE_SUBSTRACTED = ISNULL(CBUD_VALUE_SUBSTRACTED, 0) + @SubValue ");
            sb.AppendLine("      WHERE CBUD_CUSTOMER_ID = @pAccountId                             ");
            if (updateLevelPoints)
            {
                sb.AppendLine("        AND CBUD_BUCKET_ID = @pLevelPoints                           ");
            }
            else
            {
                sb.AppendLine("        AND CBUD_BUCKET_ID = @pBucketId                              ");
            }
            sb.AppendLine("        AND CBUD_GAMING_DAY = @pGamingDay;                             ");
            sb.AppendLine(" END                                                                   ");

            sb.AppendLine(" ELSE                                                                  ");
            sb.AppendLine(" BEGIN                                                                 ");

            // For a new day row, the operation amount replaces one side of the split: Add, Set,
            // SaleChips and AddDecrement put it in @AddValue, and Sub and PurchaseChips put it in
            // @SubValue. The other side keeps its computed value, and SubIncrement keeps both.
            GetOperationAmountFilter(operation, sb);
            // GetInsertQuery also writes the END of this ELSE block, so it must come right after
            // the ELSE BEGIN and the SET emitted just above.
            GetInsertQuery(updateLevelPoints, sb);

            // A day row left with value, added and subtracted all 0 carries no information and is
            // removed. For example, a Set to 0 on an account with no balance inserts a row of
            // zeros, which this DELETE then removes.
            sb.AppendLine("DELETE FROM  CUSTOMER_BUCKET_BY_GAMING_DAY                             ");
            sb.AppendLine("      WHERE  CBUD_GAMING_DAY                  = @pGamingDay            ");
            sb.AppendLine("        AND  CBUD_CUSTOMER_ID                 = @pAccountId            ");
            if (updateLevelPoints)
            {
                sb.AppendLine("        AND  CBUD_BUCKET_ID                   = @pLevelPoints        ");
            }
            else
            {
                sb.AppendLine("        AND  CBUD_BUCKET_ID                   = @pBucketID           ");
            }

            sb.AppendLine("        AND  ISNULL(CBUD_VALUE,0)             = 0                      ");
            sb.AppendLine("        AND  ISNULL(CBUD_VALUE_ADDED,0)       = 0                      ");
            sb.AppendLine("        AND  ISNULL(CBUD_VALUE_SUBSTRACTED,0) = 0                      ");
            sb.AppendLine("                                                                       ");

            return sb;
        }

        private static void GetInsertQuery(bool updateLevelPoints, StringBuilder sb)
        {
            sb.AppendLine("     INSERT INTO CUSTOMER_BUCKET_BY_GAMING_DAY (                       ");
            sb.AppendLine("         CBUD_GAMING_DAY                                               ");
            sb.AppendLine("       , CBUD_CUSTOMER_ID                                              ");
            sb.AppendLine("       , CBUD_BUCKET_ID                                                ");
            sb.AppendLine("       , CBUD_VALUE                                                    ");
            sb.AppendLine("       , CBUD_VALUE_ADDED                                              ");
            sb.AppendLine("       , CBUD_VALUE_SUBSTRACTED                                        ");
            sb.AppendLine("       )                                                               ");
            sb.AppendLine("     VALUES                                                            ");
            sb.AppendLine("     (                                                                 ");
            sb.AppendLine("           @pGamingDay                                                 ");
            sb.AppendLine("         , @pAccountId                                                 ");
            if (updateLevelPoints)
            {
                sb.AppendLine("         , @pLevelPoints                                             ");
                sb.AppendLine("         , " + LevelPointsValueSql);
            }
            else
            {
                sb.AppendLine("         , @pBucketID                                                ");
                sb.AppendLine("         , @pCustomerBucketNewValue                                    ");
            }
            sb.AppendLine("         , @AddValue                                                   ");
            sb.AppendLine("         , @SubValue                                                   ");
            sb.AppendLine("     );                                                                ");
            sb.AppendLine(" END                                                                   ");

            // @@ROWCOUNT is read after the IF/ELSE ends, so it reflects whichever day-row UPDATE
            // or INSERT ran, and it is read before the DELETE that follows. Only the part's
            // fragment adds it, matching one counted row per part in numRows.
            if (!updateLevelPoints)
            {
                sb.AppendLine(" SET @pRowsAffected = @pRowsAffected + @@ROWCOUNT;                   ");
            }
        }

        private static void GetOperationCbuFilter(BucketOperation operation, StringBuilder sb)
        {
            switch (operation)
            {
                case BucketOperation.Add:
                case BucketOperation.SaleChips:
                    sb.AppendLine("      SET CBU_VALUE = (ISNULL(CBU_VALUE, 0) + @pOperationAmount)  ");
                    break;

                case BucketOperation.Sub:
                case BucketOperation.PurchaseChips:
                    sb.AppendLine("      SET CBU_VALUE = (ISNULL(CBU_VALUE, 0) - @pOperationAmount)  ");
                    break;

                case BucketOperation.Set:
                case BucketOperation.AddDecrement:
                    sb.AppendLine("      SET CBU_VALUE = @pOperationAmount                           ");
                    break;

                case BucketOperation.SubIncrement:
                    sb.AppendLine("      SET CBU_VALUE = CASE WHEN (ISNULL(CBU_VALUE, 0) - @pOperationAmount > 0) THEN ");
                    sb.AppendLine("                                (ISNULL(CBU_VALUE, 0) - @pOperationAmount)          ");
                    sb.AppendLine("                           ELSE                                                     ");
                    sb.AppendLine("                               0                                                    ");
                    sb.AppendLine("                      END                                                           ");
                    break;

                default:
                    throw new Exception(" UpdateBucketAmount. Invalid nameof(Operation) value ");
            }
        }

        /// <summary>
        /// Emits a single SET line inside the ELSE block of the day-row SQL. Operations without a
        /// case emit nothing and raise no error, unlike the amount builder.
        /// </summary>
        private static void GetOperationAmountFilter(BucketOperation operation, StringBuilder sb)
        {
            switch (operation)
            {
                case BucketOperation.Add:
                case BucketOperation.Set:
                case BucketOperation.SaleChips:
                case BucketOperation.AddDecrement:
                    sb.AppendLine("SET @AddValue = @pOperationAmount;                                 ");
                    break;
                case BucketOperation.Sub:
                case BucketOperation.PurchaseChips:
                    sb.AppendLine("SET @SubValue = @pOperationAmount;                                 ");
                    break;
            }
        }

        /// <summary>
        /// Returns the terminal's TE_THEORETICAL_PAYOUT. When that is NULL, it uses the
        /// PlayerTracking TerminalDefaultPayout parameter divided by 100 (95 becomes 0.95), or 0
        /// when that parameter is also missing. For an unknown terminal id there is no row,
        /// ExecuteScalar returns null, and the result is 0.
        /// </summary>
        public decimal GetTheoreticalPayout(int terminalId, IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new Exception("BucketsUpdateResponseDto.GetTheoreticalPayout(). Null parameter 'transaction'");
            }
            
            _logger.Trace($"Enter BucketsUpdateResponseDto.GetTheoreticalPayout(terminalId : {terminalId})");

            var sb = new StringBuilder();
            decimal result = 0;
            sb.AppendLine(" DECLARE @_theoretical_payout  MONEY                                                                ");
            // CAST to MONEY fails if GP_KEY_VALUE holds text that is not a number, and that error
            // stops the whole query.
            sb.AppendLine(" SET @_theoretical_payout = ISNULL ( ( SELECT  CAST (GP_KEY_VALUE AS MONEY)                         ");
            sb.AppendLine("                                         FROM  GENERAL_PARAMS                                       ");
            sb.AppendLine("                                        WHERE  GP_GROUP_KEY   = 'PlayerTracking'                    ");
            sb.AppendLine("                                          AND  GP_SUBJECT_KEY = 'TerminalDefaultPayout' ), 0) / 100 ");
            sb.AppendLine(" SELECT                                                                                             ");
            sb.AppendLine("   ISNULL(TE_THEORETICAL_PAYOUT, @_theoretical_payout)                                              ");
            sb.AppendLine(" FROM                                                                                               ");
            sb.AppendLine("   TERMINALS                                                                                        ");
            sb.AppendLine(" WHERE TE_TERMINAL_ID = @terminalId                                                                 ");
            using (var cmd = new SqlCommand(sb.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                cmd.Parameters.Add("@terminalId", SqlDbType.BigInt).Value = terminalId;
                var scalar = cmd.ExecuteScalar();
                if (scalar != null && scalar != DBNull.Value)
                {
                    result = (decimal)scalar;
                }
            }
            _logger.Trace($"Leave BucketsUpdateResponseDto.GetTheoreticalPayout(). Return: '{result.ToString()}'");
            return result;
        }

        /// <summary>
        /// Looks up the multiplier for a terminal and level and returns it only when the schedule's
        /// affected bucket equals request.BucketId; otherwise the result is 1. Only the first row
        /// is examined. No row, a NULL affected bucket (which includes no schedule match through
        /// the LEFT JOIN) or a different bucket all give 1.
        /// </summary>
        public decimal GetBucketMultiplier(GetBucketMultiplierRequest request, IDbTransaction transaction)
        {

            if (request == null)
            {
                throw new Exception("BucketsUpdateResponseDto.GetBucketMultiplier(). Null parameter 'request'");
            }

            if (transaction == null)
            {
                throw new Exception("BucketsUpdateResponseDto.GetBucketMultiplier(). Null parameter 'transaction'");
            }
            
            _logger.Trace($"Enter BucketsUpdateResponseDto.GetBucketMultiplier(accountId : {request.ToString()})");

            var sb = new StringBuilder();
            DataTable dataTable = new DataTable();

            sb.AppendLine(" SELECT     BMA_MULTIPLIER               ");
            sb.AppendLine("            , BM_BUCKET_AFECTED_ID       ");
            sb.AppendLine(" FROM       BUCKETS_MULTIPLIER_TO_APPLY  ");
            sb.AppendLine(" LEFT JOIN  BUCKETS_MULTIPLIER_SCHEDULE  ");
            sb.AppendLine(" ON         BMA_BUCKET_ID = BM_BUCKET_ID ");
            sb.AppendLine(" WHERE      BMA_TERMINAL_ID = @terminal  ");
            sb.AppendLine(" AND        BMA_LEVEL = @pLevel          ");

            using (SqlCommand sql_command = new SqlCommand(sb.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                sql_command.Parameters.Add("@terminal", SqlDbType.BigInt).Value = request.TerminalId;
                sql_command.Parameters.Add("@pLevel", SqlDbType.Int).Value = request.LevelId;

                using (SqlDataAdapter _adapter = new SqlDataAdapter(sql_command))
                {
                    _adapter.Fill(dataTable);
                    if (dataTable.Rows.Count == 0)
                    {
                        _logger.Trace("Leave BucketsUpdateResponseDto.GetBucketMultiplier(). Return: '1'");
                        return 1;
                    }

                    if (dataTable.Rows[0].IsNull("BM_BUCKET_AFECTED_ID"))
                    {
                        _logger.Trace("Leave BucketsUpdateResponseDto.GetBucketMultiplier(). Return: '1'");
                        return 1;
                    }
                    // The affected bucket id is compared through int.Parse of its text, so any
                    // integer column type works; a non-numeric value would throw here.
                    if (int.Parse(dataTable.Rows[0]["BM_BUCKET_AFECTED_ID"].ToString()) == (int)request.BucketId)
                    {
                        decimal _value;
                        // TryParse leaves 0 when the text cannot be parsed, so a NULL multiplier,
                        // which reads as an empty string, yields 0 rather than 1.
                        decimal.TryParse(dataTable.Rows[0]["BMA_MULTIPLIER"].ToString(), out _value);
                        _logger.Trace($"Leave BucketsUpdateResponseDto.GetBucketMultiplier(). Return: '{_value}'");
                        return _value;
                    }
                }
            }
            _logger.Trace("Leave BucketsUpdateResponseDto.GetBucketMultiplier(). Return: '1'");
            return 1;
        }

        /// <summary>
        /// Maps each of the account's CUSTOMER_BUCKET rows to its bucket id and balance, reading a
        /// NULL balance as 0. Dictionary.Add throws if the account has two rows for the same
        /// bucket, and an account with no rows gives an empty dictionary.
        /// </summary>
        public Dictionary<BucketId, decimal> GetBucketListFromAccount(long accountId, IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new Exception("BucketsUpdateResponseDto.GetBucketListFromAccount(). Null parameter 'transaction'");
            }
            
            _logger.Trace($"Enter BucketsUpdateResponseDto.GetBucketListFromAccount(accountId : {accountId})");

            var strSql = new StringBuilder();
            Dictionary<BucketId, decimal> result = new Dictionary<BucketId, decimal>();

            strSql.AppendLine(" SELECT  CBU_BUCKET_ID                 ");
            strSql.AppendLine("         , CBU_VALUE                   ");
            strSql.AppendLine(" FROM    CUSTOMER_BUCKET               ");
            strSql.AppendLine(" WHERE   CBU_CUSTOMER_ID = @pAccountId ");


            using (var command = new SqlCommand(strSql.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;

                using (var sql_reader = command.ExecuteReader())
                {
                    while (sql_reader.Read())
                    {
                        // GetInt64 requires the id column to arrive as bigint. The id is then cast
                        // to BucketId without checking that it is a defined member.
                        result.Add((BucketId)sql_reader.GetInt64(sql_reader.GetOrdinal("CBU_BUCKET_ID")),
                                        sql_reader.IsDBNull(sql_reader.GetOrdinal("CBU_VALUE")) ? 0 :
                                            (decimal)sql_reader["CBU_VALUE"]);
                    }
                }
            }

            _logger.Trace("Leave BucketsUpdateResponseDto.GetBucketListFromAccount(). Return: '" + result.ToString() + "'");

            return result;
        }

        /// <summary>
        /// Returns A, B and K factor rows with VALUE 0, taken from two sets joined by UNION.
        /// Level-based buckets (BU_LEVEL_FLAGS 1) contribute only the BUCKET_LEVELS row for the
        /// account's holder level, with a NULL level read as 0. Buckets not based on levels (flag
        /// 0) contribute every one of their BUCKET_LEVELS rows. Both sets keep only enabled buckets
        /// whose calculation type equals ByLevels, with NULL read as 1, and both leave out the two
        /// level-points parts.
        /// </summary>
        public IList<BucketsByAccount> GetBucketsDataTableByAccount(long accountId, IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new Exception("BucketsUpdateResponseDto.GetBucketsDataTableByAccount(). Null parameter 'transaction'");
            }
            
            _logger.Trace($"Enter BucketsUpdateResponseDto.GetBucketsDataTableByAccount(accountId : {accountId})");

            var strSql = new StringBuilder();
            IList<BucketsByAccount> result;

            strSql.AppendLine(" SELECT   BU_BUCKET_ID AS BucketId                                                             ");
            strSql.AppendLine("          , BUL_A_FACTOR AS AFactor                                                            ");
            strSql.AppendLine("          , BUL_B_FACTOR AS BFactor                                                            ");
            strSql.AppendLine("          , BU_K_FACTOR AS KFactor                                                             ");
            strSql.AppendLine("          , VALUE = 0                                                                          ");
            strSql.AppendLine(" FROM  BUCKETS                                                                                 ");
            strSql.AppendLine(" INNER JOIN  BUCKET_LEVELS BYLEVEL ON [BUCKETS].[BU_BUCKET_ID] = BYLEVEL.[BUL_BUCKET_ID]       ");
            strSql.AppendLine(" AND  BUCKETS.[BU_LEVEL_FLAGS] = 1 /* VA POR NIVELES*/                                         ");
            // If the account does not exist, the IN list is empty, so the first set gives no rows
            // while the second still returns all of its rows.
            strSql.AppendLine(" WHERE  BUL_LEVEL_ID IN ( SELECT   ISNULL(AC_HOLDER_LEVEL,0)                                   ");
            strSql.AppendLine("        FROM   ACCOUNTS                                                                        ");
            strSql.AppendLine("        WHERE  AC_ACCOUNT_ID = @AccountId)                                                     ");
            strSql.AppendLine("        AND  BU_ENABLED = 1                                                                    ");
            strSql.AppendLine("        AND  ISNULL(BU_CALCULATION_TYPE, 1) = @pCalculationType                                ");
            strSql.AppendLine(string.Format("        AND  NOT ( BU_BUCKET_ID = {0}                ", (int)BucketId.RankingLevelPointsGenerated));
            strSql.AppendLine(string.Format("        OR BU_BUCKET_ID = {0}                     ", (int)BucketId.RankingLevelPointsDiscretional));
            strSql.AppendLine("        ) ");
            // UNION removes duplicate rows across and within both sets, so identical factor rows
            // from the two halves appear only once.
            strSql.AppendLine(" UNION                                                                                         ");
            strSql.AppendLine(" SELECT   BU_BUCKET_ID AS BucketId                                                             ");
            strSql.AppendLine("          , BUL_A_FACTOR AS AFactor                                                            ");
            strSql.AppendLine("          , BUL_B_FACTOR AS BFactor                                                            ");
            strSql.AppendLine("          , BU_K_FACTOR AS KFactor                                                             ");
            strSql.AppendLine("          , VALUE = 0.0                                                                        ");
            strSql.AppendLine(" FROM  BUCKETS                                                                                 ");
            strSql.AppendLine(" INNER JOIN  BUCKET_LEVELS NOTBYLEVEL ON [BUCKETS].[BU_BUCKET_ID] = NOTBYLEVEL.[BUL_BUCKET_ID] ");
            strSql.AppendLine("             AND  BUCKETS.[BU_LEVEL_FLAGS] = 0 /* NO VA POR NIVELES*/                          ");
            strSql.AppendLine(" WHERE  BU_ENABLED = 1                                                                         ");
            strSql.AppendLine(" AND  ISNULL(BU_CALCULATION_TYPE, 1) = @pCalculationType                                       ");
            strSql.AppendLine(string.Format(" AND  NOT ( BU_BUCKET_ID = {0}                       ", (int)BucketId.RankingLevelPointsGenerated));
            strSql.AppendLine(string.Format(" OR BU_BUCKET_ID = {0}                            ", (int)BucketId.RankingLevelPointsDiscretional));
            strSql.AppendLine(" ) ");

            using (var sql_command = new SqlCommand(strSql.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                sql_command.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = accountId;
                sql_command.Parameters.Add("@pCalculationType", SqlDbType.Int).Value = BucketCalculationType.ByLevels;

                var _sql_da = new SqlDataAdapter();
                _sql_da.SelectCommand = sql_command;

                var dsBuckets = new DataSet();
                _sql_da.Fill(dsBuckets);

                result = _dataSetConverter.Convert<BucketsByAccount>(dsBuckets.Tables[0]);
            }

            _logger.Trace("Leave BucketsUpdateResponseDto.GetBucketsDataTableByAccount(). Return: '" + result.ToString() + "'");
            return result;
        }

        /// <summary>
        /// Returns the account's holder level: 0 for a NULL level, and 0 when no account has that
        /// id, because ExecuteScalar then returns null. The unboxing cast to int requires the
        /// column to arrive as an int.
        /// </summary>
        public int GetAccountLevel(long accountId, IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new Exception("BucketsUpdateResponseDto.GetAccountLevel(). Null parameter 'transaction'");
            }
            
            _logger.Trace($"Enter BucketsUpdateResponseDto.GetAccountLevel(accountId : {accountId})");

            var strSql = new StringBuilder();
            int result = 0;

            strSql.Append(" SELECT ISNULL(AC_HOLDER_LEVEL, 0) ");
            strSql.Append(" FROM   ACCOUNTS                   ");
            strSql.Append(" WHERE  AC_ACCOUNT_ID = @pAccount  ");

            using (SqlCommand cmd = new SqlCommand(strSql.ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                cmd.Parameters.Add("@pAccount", SqlDbType.BigInt).Value = accountId;
                var scalar =  cmd.ExecuteScalar();
                if (scalar != null && scalar != DBNull.Value)
                {
                    result = (int)scalar;
                }
            }

            _logger.Trace($"Leave BucketsUpdateResponseDto.GetAccountLevel(). Return: '{result.ToString()}'");
            return result;
        }

        /// <summary>
        /// Runs the balance-add SQL from GetUpdateCustomerBucketSql (SaleChips, balance and day row
        /// both on, level points off) for each row of request.DataTable through a SqlDataAdapter,
        /// then returns the same table. Each row supplies ACCOUNT_ID, BUCKET_ID and WONVALUE. After
        /// its statement runs, the balance read before the change is written back to that row's
        /// INITIAL_BALANCE. A null or empty table skips the database entirely.
        /// </summary>
        public BatchUpdateBucketsResponse BatchUpdateBuckets(BatchUpdateBucketsRequest request, IDbTransaction transaction)
        {
            if (request == null)
            {
                throw new Exception("BucketsUpdateResponseDto.BatchUpdateBuckets(). Null parameter 'request'");
            }
            if (transaction == null)
            {
                throw new Exception("BucketsUpdateResponseDto.BatchUpdateBuckets(). Null parameter 'transaction'");
            }
            
            _logger.Trace($"Enter BucketsUpdateResponseDto.BatchUpdateBuckets(request : {request.ToString()})");
            
            BatchUpdateBucketsResponse result;
            if (request.DataTable != null && request.DataTable.Rows.Count > 0)
            {
                // Level points are off here, so the SQL never refers to the level-points
                // parameters, and this command does not bind them.
                using (var cmd = new SqlCommand(GetUpdateCustomerBucketSql(BucketOperation.SaleChips, true, true, false).ToString(), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
                {
                    cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).SourceColumn = "ACCOUNT_ID";
                    cmd.Parameters.Add("@pBucketID", SqlDbType.BigInt).SourceColumn = "BUCKET_ID";
                    cmd.Parameters.Add("@pOperationAmount", SqlDbType.Money).SourceColumn = "WONVALUE";
                    // The gaming day is the date of Misc_Database.TodayOpening as yyyyMMdd digits
                    // in an int, one day earlier for ByTodayPlayed. The same value is used for
                    // every row.
                    DateTime todayOpening = Bralavia.Database.Misc_Database.TodayOpening();
                    if (request.CalculationType == BucketCalculationType.ByTodayPlayed)
                    {
                        todayOpening = todayOpening.AddDays(-1);
                    }
                    cmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = int.Parse(todayOpening.ToString("yyyyMMdd"));
                    // Of the output parameters, only @pCustomerBucketOldValue has a SourceColumn
                    // (INITIAL_BALANCE); the new value and the row count are not copied to any
                    // column.
                    cmd.Parameters.Add("@pRowsAffected", SqlDbType.BigInt).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@pCustomerBucketNewValue", SqlDbType.Money).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@pCustomerBucketOldValue", SqlDbType.Money).Direction = ParameterDirection.Output;
                    cmd.Parameters["@pCustomerBucketOldValue"].SourceColumn = "INITIAL_BALANCE";

                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                    {

                        // The SQL is set as the InsertCommand, so Update runs it only for rows in
                        // the Added state. UpdateBatchSize 500 sends up to 500 rows per round
                        // trip. With ContinueUpdateOnError false, the first failing row raises an
                        // exception, and the caller's transaction decides what to undo.
                        dataAdapter.InsertCommand = cmd;
                        dataAdapter.InsertCommand.Connection = (SqlConnection)transaction.Connection;
                        dataAdapter.InsertCommand.Transaction = (SqlTransaction)transaction;
                        dataAdapter.ContinueUpdateOnError = false;
                        dataAdapter.UpdateBatchSize = 500;
                        // OutputParameters makes the adapter copy the mapped output values back
                        // into each row after its statement runs, which is how INITIAL_BALANCE
                        // gets filled.
                        dataAdapter.InsertCommand.UpdatedRowSource = UpdateRowSource.OutputParameters;
                        dataAdapter.Update(request.DataTable);

                    }

                }
            }
            // The response wraps the same DataTable instance, so the caller sees the
            // INITIAL_BALANCE values the adapter wrote; when the table was null or empty, it comes
            // back unchanged.
            result = new BatchUpdateBucketsResponse()
            {
                DataTable = request.DataTable
            };
            _logger.Trace("Leave BucketsUpdateResponseDto.BatchUpdateBuckets(). Return: '" + result.ToString() + "'");
            return result;
        }
    }
}
