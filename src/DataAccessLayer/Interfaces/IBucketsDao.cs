namespace Bralavia.Buckets.Application.DataAccessLayer.Interfaces
{
    using System.Collections.Generic;
    using System.Data;
    using Constants.Legacy.Buckets;
    using Bralavia.Buckets.Application.DataAccessLayer.Model;

    /// <summary>
    /// Buckets data access.
    /// </summary>
    public interface IBucketsDao
    {
        /// <summary>
        /// Get bucket data.
        /// </summary>
        /// <param name="transaction">Database transcation.</param>
        /// <returns>Bucket default values.</returns>
        IList<BucketDataResponse> GetBucketDataList(IDbTransaction transaction);

        /// <summary>
        /// Reset Bucket values that have CustomerId equal to 0.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        void BucketsCustomerIdEmpty(IDbTransaction transaction);

        /// <summary>
        /// Read specific profile bucket
        /// </summary>
        /// <param name="profileId">Profile id</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>List of BucketProfileItem</returns>
        IList<BucketProfileResponse> GetBucketsByProfile(long profileId, IDbTransaction transaction);

        /// <summary>
        /// Get Bucket Id data for specific bucket.
        /// </summary>
        /// <param name="bucketId">Bucket id to locate.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket info profile</returns>
        BucketInfoResponse GetBucketInfo(BucketId bucketId, IDbTransaction transaction);

        /// <summary>
        /// Reset Bucket values.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        void BucketsEmpty(IDbTransaction transaction);

        /// <summary>
        /// Get back buckets to default configuration.
        /// </summary>
        /// <param name="batchSize">Max number of records to update.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Delayed records to update.</returns>
        int BatchBucketsEmpty(int batchSize, IDbTransaction transaction);

        /// <summary>
        /// Read expire buckets, manual configuration
        /// </summary>
        /// <param name="maxRecordsToExpire">Max num records to expire</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Buckets to expire manual configuration</returns>
        IList<BucketsToExpireManualResponse> ReadBucketsToExpireManual(int maxRecordsToExpire, IDbTransaction transaction);

        /// <summary>
        /// Read expire buckets, automatically configuration
        /// </summary>
        /// <param name="maxRecordsToExpire">Max num records to expire</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Buckets to expire automatically configuration</returns>
        IList<BucketsToExpireManualResponse> ReadBucketsToExpireAutomatic(int maxRecordsToExpire, IDbTransaction transaction);

        /// <summary>
        /// Check the column data to verify if the button can be expired.
        /// </summary>
        /// <param name="bucketId1">First bucket</param>
        /// <param name="bucketId2">Second bucket</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Data column</returns>
        bool BucketsHaveSameConfiguration(BucketId bucketId1, BucketId bucketId2, IDbTransaction transaction);

        /// <summary>
        /// Get free amount in a bucket.
        /// Get amount granted for all buckets available (Daily, Personal, Promotional and Loyalty).
        /// </summary>
        /// <param name="request">Request object with account id and profile id.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Result for the query.</returns>
        GetCurrentAmountGrantedResponse GetCurrentAmountGranted(GetCurrentAmountGrantedRequest request, IDbTransaction transaction);

        /// <summary>
        /// Update bucket in profile
        /// </summary>
        /// <param name="request">Data to update</param>
        /// <param name="transaction">Database transaction.</param>
        void UpdateBucketByProfile(UpdateBucketByProfileRequest request, IDbTransaction transaction);

        /// <summary>
        /// Get all buckets id based on type of bucket.
        /// </summary>
        /// <param name="request">Enumerator.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket info.</returns>
        IList<long> GetBucketsId(GetBucketsIdRequest request, IDbTransaction transaction);

        /// <summary>
        /// Get buckets by account.
        /// Only provide buckets configured as "customer visibility".
        /// </summary>
        /// <param name="accountId">Account identifier</param>
        /// <param name="terminal">Used to filter set visibility</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Table with buckets info formatted.</returns>
        IList<GetBucketsByUserResponse> GetBucketsByUser(long accountId, int terminal, IDbTransaction transaction);

        /// <summary>
        /// Check if exists the bucket id.
        /// </summary>
        /// <param name="bucketId">Bucket id to look up.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>
        /// True: Exists.
        /// False: Not exists.
        /// </returns>
        bool GetBucketName(BucketId bucketId, IDbTransaction transaction);

        /// <summary>
        /// Get bucket type_Id field.
        /// </summary>
        /// <param name="bucketId">Bucket id.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket type or undefined.</returns>
        long GetBucketType(long bucketId, IDbTransaction transaction);

        /// <summary>
        /// Increment, Decrement or Set bucket value for Account and Automatic Granted.
        /// </summary>
        /// <param name="request">Request parameters</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>bucketsUpdateResponse</returns>
        BucketsUpdateResponse UpdateCustomerBucket(UpdateCustomerBucketRequest request, IDbTransaction transaction);

        /// <summary>
        /// Get theoreticalPayout for terminal.
        /// </summary>
        /// <param name="terminalId">Terminal identifier</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>theoreticalPayout</returns>
        decimal GetTheoreticalPayout(int terminalId, IDbTransaction transaction);

        /// <summary>
        /// Get bucket coefficient if account use bucket.
        /// </summary>
        /// <param name="request">Request for calculate multiplier.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket coefficient.</returns>
        decimal GetBucketMultiplier(GetBucketMultiplierRequest request, IDbTransaction transaction);

        /// <summary>
        /// Get a dictionary with key BucketId and Value current Balance for bucket.
        /// </summary>
        /// <param name="accountId">Account id to retrieve values.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>List of buckets.</returns>
        Dictionary<BucketId, decimal> GetBucketListFromAccount(long accountId, IDbTransaction transaction);

        /// <summary>
        /// Get a data table with buckets by account.
        /// </summary>
        /// <param name="accountId">Account id to retrieve values.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Data table.</returns>
        IList<BucketsByAccount> GetBucketsDataTableByAccount(long accountId, IDbTransaction transaction);

        /// <summary>
        /// Account level
        /// </summary>
        /// <param name="accountId">Account</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Level</returns>
        int GetAccountLevel(long accountId, IDbTransaction transaction);

        /// <summary>
        /// Set a new amount to internal Tables Buckets for all account related and movements.
        /// </summary>
        /// <param name="request">Buckets update requests</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Test with each account ID with amount truncated produced by cents conversion.</returns>
        BatchUpdateBucketsResponse BatchUpdateBuckets(BatchUpdateBucketsRequest request, IDbTransaction transaction);
    }
}
