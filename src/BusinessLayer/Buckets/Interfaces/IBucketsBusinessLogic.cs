namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Constants.Legacy.Buckets;
    using Dtos;
    using Bralavia.Buckets.Application.BusinessLayer.Dtos;
    using WELVOLIA.Common;

    /// <summary>
    /// Buckets BusinessLogic.
    /// </summary>
    public interface IBucketsBusinessLogic
    {
        /// <summary>
        /// Audit bucket value
        /// </summary>
        /// <param name="bucketProfile">Bucket profile data.</param>
        /// <returns>Bucket value.</returns>
        string AuditBucketProfile(BucketProfileResponseDto bucketProfile);

        /// <summary>
        /// Get Bucket name.
        /// </summary>
        /// <param name="bucketId">Bucket Id.</param>
        /// <param name="data">Bucket information.</param>
        /// <returns>Bucket name.</returns>
        string GetBucketName(int bucketId, IList<BucketDataResponseDto> data);

        /// <summary>
        /// Get bucket data.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket default values.</returns>
        ResponseDto<IList<BucketDataResponseDto>> GetBucketDataList(IDbTransaction transaction);

        /// <summary>
        /// Add bucket amount won to a dictionary.
        /// </summary>
        /// <param name="data">Previous data.</param>
        /// <param name="request">Data containing the AmountWon.</param>
        /// <param name="bucketId">BucketId.</param>
        /// <returns>Dictionary.</returns>
        WonBucketDictResponseDto AddWonBucketToDict(WonBucketDictRequestDto data, WonBucketDto request, BucketId bucketId);

        /// <summary>
        /// Verify if buckets customerId attributes not is empty
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Operation result.</returns>
        bool BucketsCustomerIdEmpty(IDbTransaction transaction);

        /// <summary>
        /// Read specific profile bucket
        /// </summary>
        /// <param name="bucketId">Indicate which bucket. Use Bucket Id</param>
        /// <param name="profileId">Profile Id. 0 if undefined</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>BucketProfileItem</returns>
        BucketProfileResponseDto GetBucketByProfile(BucketId bucketId, long profileId, IDbTransaction transaction);

        /// <summary>
        /// Returns all buckets by profile: DAILY,PERSONAL,PROMOTIONAL and LOYALTY
        /// </summary>
        /// <param name="profileId">Profile id</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>List of BucketProfileItem</returns>
        IList<BucketProfileResponseDto> GetBucketsByProfile(long profileId, IDbTransaction transaction);

        /// <summary>
        /// Bucket properties
        /// </summary>
        /// <param name="bucketId">Bucket Id</param>
        /// <param name="profileId">Profile</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket properties dto</returns>
        BucketPropertiesResponseDto GetProperties(BucketId bucketId, long profileId, IDbTransaction transaction);

        /// <summary>
        /// Bucket properties
        /// </summary>
        /// <param name="bucketId">Bucket Id</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket properties dto</returns>
        BucketPropertiesResponseDto GetProperties(BucketId bucketId, IDbTransaction transaction);

        /// <summary>
        /// Get Device visibility
        /// </summary>
        /// <param name="databaseValue">Value from db of the visibility</param>
        /// <param name="device">Device to get the bit</param>
        /// <returns>Device visibility status</returns>
        bool ReadDeviceVisibility(long databaseValue, BucketVisibility device);

        /// <summary>
        /// Set device visibility
        /// </summary>
        /// <param name="baseValue">Base value to set the visibility bit</param>
        /// <param name="device">Device to set the bit</param>
        /// <param name="status">New visivility of the bit</param>
        /// <returns>Final value to update the DB.</returns>
        ulong SetDeviceVisibility(ulong baseValue, BucketVisibility device, bool status);

        /// <summary>
        /// Check if should empty bucket.
        /// </summary>
        /// <param name="dailyBucketsEmpty">Fecha del último vaciado.</param>
        /// <param name="todayOpening">Apertura del día.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>New daily empty would cases.</returns>
        ResponseDto<DateTime> BucketsEmpty(DateTime dailyBucketsEmpty, DateTime todayOpening, IDbTransaction transaction);

        /// <summary>
        /// Get back buckets to default configuration.
        /// </summary>
        /// <param name="batchSize">Max number of records to update.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Indicate if should be continued</returns>
        bool BatchBucketsEmpty(int batchSize, IDbTransaction transaction);

        /// <summary>
        /// Checks if two buckets are exactly the same in all fields.
        /// </summary>
        /// <param name="bucketId1">First bucket.</param>
        /// <param name="bucketId2">Second bucket.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>True if buckets are the same. False otherwise.</returns>
        bool BucketsHaveSameConfiguration(BucketId bucketId1, BucketId bucketId2, IDbTransaction transaction);

        /// <summary>
        /// Insert promotion to an account.
        /// This function does not consider if the promotion overflows to other bucket.
        /// </summary>
        /// <param name="request">Data about the promotion to insert.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Result of the operation.</returns>
        bool InsertPromotionToAccount(InsertPromotionToAccountRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Get amount granted for all buckets available (Daily, Personal, Promotional and Loyalty).
        /// </summary>
        /// <param name="request">Id account and profile.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket payout amount</returns>
        ResponseDto<GetCurrentAmountGrantedResponseDto> GetCurrentAmountGranted(GetCurrentAmountGrantedRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Update Bucket in profile
        /// </summary>
        /// <param name="request">Data to update</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Operation result</returns>
        bool UpdateBucketByProfile(UpdateBucketByProfileRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Indicate if promotion can be add to asociate promotion bucket.
        /// uint: Represents total amount won awarded.
        /// int: Represents number of promotions won awarded.
        /// </summary>
        /// <param name="request">Data to validate</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Operation result</returns>
        IsBucketLimitExceededResponseDto IsBucketLimitExceeded(IsBucketLimitExceededRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Get in session multiplier.
        /// </summary>
        /// <param name="request">Request object with information.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Multiplier to use in session.</returns>
        Currency GetInSessionMultiplier(GetInSessionMultiplierRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Expire buckets by inactivity.
        /// </summary>
        /// <param name="request">Details of the expiration.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Operation result</returns>
        bool BucketsExpirationByInactivityDays(BucketsExpirationByInactivityDaysRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Get Bucket Name based on enumeration.
        /// </summary>
        /// <param name="type">BucketType enumeration.</param>
        /// <returns>Bucket name.</returns>
        string GetBucketNameByType(BucketType type);

        /// <summary>
        /// Get Bucket units based on bucket type enumeration.
        /// </summary>
        /// <param name="bucketType">BucketType enumeration.</param>
        /// <returns>Bucket units.</returns>
        BucketUnits GetBucketUnits(BucketType bucketType);

        /// <summary>
        /// Get Bucket info from profile
        /// </summary>
        /// <param name="bucketId">Bucket Id</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket Info</returns>
        ResponseDto<BucketInfoResponseDto> GetBucketInfo(BucketId bucketId, IDbTransaction transaction);

        /// <summary>
        /// Get Bucket Profile.
        /// </summary>
        /// <param name="bucketId">Bucket id parameter.</param>
        /// <param name="idProfile">Id Profile parameter.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Returns a bucket profile object.</returns>
        BucketProfileResponseDto BucketProfile(BucketId bucketId, long idProfile, IDbTransaction transaction);

        /// <summary>
        /// Get Bucket name.
        /// </summary>
        /// <param name="bucketId">Bucket id parameter.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Returns a bucket name.</returns>
        ResponseDto<string> GetBucketName(BucketId bucketId, IDbTransaction transaction);

        /// <summary>
        /// Get Bucket name.
        /// </summary>
        /// <param name="movementType">Movement type</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Returns a bucket name.</returns>
        ResponseDto<string> GetBucketName(MovementType movementType, IDbTransaction transaction);

        /// <summary>
        /// Get bucket name.
        /// </summary>
        /// <param name="cashierMovement">Movement type.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket name.</returns>
        ResponseDto<string> GetBucketName(Bralavia.Enums.CASHIER_MOVEMENT cashierMovement, IDbTransaction transaction);

        /// <summary>
        /// Get Bucket Type.
        /// </summary>
        /// <param name="movementType">Movement type.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket type.</returns>
        BucketType GetBucketType(MovementType movementType, IDbTransaction transaction);

        /// <summary>
        /// Get Bucket Type.
        /// </summary>
        /// <param name="cashierMovement">Movement type.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket type.</returns>
        BucketType GetBucketType(Bralavia.Enums.CASHIER_MOVEMENT cashierMovement, IDbTransaction transaction);

        /// <summary>
        /// Get bucket type based on the bucketId.
        /// </summary>
        /// <param name="bucketId">Id Bucket.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>BucketType</returns>
        BucketType GetBucketType(BucketId bucketId, IDbTransaction transaction);

        /// <summary>
        /// Get all buckets id based on type of bucket.
        /// </summary>
        /// <param name="request">Filters to find buckets by type id</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>IEnumerable id buckets.</returns>
        ResponseDto<IList<long>> GetBucketsId(GetBucketsIdRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Get buckets by account.
        /// Only provide buckets configured as "customer visibility".
        /// </summary>
        /// <param name="accountId">Account identifier</param>
        /// <param name="terminal">Used to filter set visibility</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>List of buckets use bytes.</returns>
        ResponseDto<IList<GetBucketsByUserResponseDto>> GetBucketsByUser(long accountId, BucketVisibility terminal, IDbTransaction transaction);

        /// <summary>
        /// Set currency.
        /// </summary>
        /// <param name="value">Value parameter.</param>
        /// <param name="type">Type parameter.</param>
        /// <returns>Returns a string with currency.</returns>
        string SetCurrencyValue(decimal value, BucketType type);

        /// <summary>
        /// Validates Buckets are Enabled for the General Param.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>If buckets are enabled.</returns>
        bool HasBucketsEnabled(IDbTransaction transaction);

        /// <summary>
        /// Insert movements to account movements.
        /// The system will determine the bucket reason.
        /// </summary>
        /// <param name="request">Parameters to read buckets object.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Status action.</returns>
        bool CreateAccountMovements(CreateAccountMovementsRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Insert movements to account movements.
        /// Custom bucket reason.
        /// </summary>
        /// <param name="request">Parameters to read buckets object.</param>
        /// <param name="bucketsUpdateReason">Bucket reason.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Status action.</returns>
        bool CreateAccountMovements(CreateAccountMovementsRequestDto request, int? bucketsUpdateReason, IDbTransaction transaction);

        /// <summary>
        /// Insert movements to account movements.
        /// Custom bucket reason.
        /// </summary>
        /// <param name="request">Parameters to read buckets object.</param>
        /// <param name="cashierSession">Session cashier information.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Status action.</returns>
        bool CreateAccountMovements(CreateAccountMovementsRequestDto request, CashierSessionInfoDto cashierSession, IDbTransaction transaction);

        /// <summary>
        /// Insert movements to account movements.
        /// Custom bucket reason.
        /// Specify terminal.
        /// </summary>
        /// <param name="request">Parameters to read buckets object.</param>
        /// <param name="bucketsUpdateReason">Bucket reason.</param>
        /// <param name="terminalId">Terminal.</param>
        /// <param name="terminalName">Terminal name.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Status action.</returns>
        bool CreateAccountMovements(CreateAccountMovementsRequestDto request, int? bucketsUpdateReason, int terminalId, string terminalName, IDbTransaction transaction);

        /// <summary>
        /// Insert movements to cashier movements.
        /// The system will determine the bucket reason.
        /// No considera las excepciones CASHIER_SESSION y TERMINAL.
        /// </summary>
        /// <param name="request">Movements to register in table.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <param name="cashierSession">Session information.</param>
        /// <returns>Status action.</returns>
        bool CreateCashierMovements(CreateCashierMovementsRequestDto request, CashierSessionInfoDto cashierSession, IDbTransaction transaction);

        /// <summary>
        /// Get bucket multiplier/coefficient to be applied to a specific bucket.
        /// </summary>
        /// <param name="request">Request for calculate multiplier.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Bucket coefficient.</returns>
        decimal GetBucketMultiplier(GetBucketMultiplierRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Get Balanced Buckets from account buckets.
        /// </summary>
        /// <param name="request">Data for balance. Should contains a BetAmount.</param>
        /// <param name="bucketId">BucketId for wonBucket.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Dictionary that contains the amount won per bucket balanced.</returns>
        /// <remarks>
        /// The function is not updating buckets amount. It's just calculating the amount to be deducted.
        /// </remarks>
        ResponseDto<ComputeWonBucketsResponseDto> ComputeWonBuckets(ComputeWonBucketsRequestDto request, BucketId bucketId, IDbTransaction transaction);

        /// <summary>
        /// Obtiene las buckets que fueron ganadas así como sus montos.
        /// </summary>
        /// <param name="request">Datos de entrada.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Diccionario con buckets y sus montos ganados.</returns>
        /// <remarks>
        /// La función no altera los bucket.
        /// El theoreticalPayout se consulta por cada mesa in la BD.
        /// <para>
        /// Antes de llamar a la función se debe haber cargado los balances de bucket.
        /// En caso de haber cambiado el balance se tiene que cargar nuevamente. Los cambios pueden ser resultado de
        /// UpdateCustomerBucket().
        /// </para>
        /// </remarks>
        ResponseDto<WonBucketDictResponseDto> ComputeWonBuckets(ComputeWonBucketsRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Obtiene las buckets que fueron ganadas así como sus montos.
        /// </summary>
        /// <param name="request">Datos de entrada.</param>
        /// <param name="theoreticalPayout">Porcentaje de la mesa.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Diccionario con buckets y sus montos ganados.</returns>
        /// <remarks>
        /// La función no altera los bucket.
        /// El theoreticalPayout se consulta por cada mesa in la BD.
        /// <para>
        /// Antes de llamar a la función se debe haber cargado los balances de bucket.
        /// En caso de haber cambiado el balance se tiene que cargar nuevamente. Los cambios pueden ser resultado de
        /// UpdateCustomerBucket().
        /// </para>
        /// </remarks>
        ResponseDto<WonBucketDictResponseDto> ComputeWonBuckets(ComputeWonBucketsRequestDto request, decimal theoreticalPayout, IDbTransaction transaction);

        /// <summary>
        /// Call the buckets method to create movements.
        /// Valid and execute the call.
        /// </summary>
        /// <param name="request">Account to update and the bucket to use.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Status operation.</returns>
        bool CreateMovements(CreateMovementsRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Call the buckets method to create movements.
        /// Valid and execute the call.
        /// </summary>
        /// <param name="request">Account to update and the bucket to use.</param>
        /// <param name="operationId">Operation id related.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Status operation.</returns>
        bool CreateMovements(CreateMovementsRequestDto request, long operationId, IDbTransaction transaction);

        /// <summary>
        /// Increment, Decrement or Set bucket value for Account and Automatic Granted.
        /// </summary>
        /// <param name="request">Request parameters</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Buckets Update Response.</returns>
        BucketsUpdateResponseDto UpdateCustomerBucket(UpdateCustomerBucketRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Increment, Decrement or Set bucket value for Account only Loyalty program points quota.
        /// </summary>
        /// <param name="request">Request parameters</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Buckets Update Response.</returns>
        BucketsUpdateResponseDto UpdateCustomerBucketLoyalty(UpdateCustomerBucketRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Get the theoreticalPayout for specific terminal
        /// </summary>
        /// <param name="terminalId">Terminal to obtain the theoreticalPayout</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>TheoreticalPayout for terminal</returns>
        ResponseDto<decimal> GetTheoreticalPayout(int terminalId, IDbTransaction transaction);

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
        ResponseDto<IList<BucketsByAccountDto>> GetBucketsDataTableByAccount(long accountId, IDbTransaction transaction);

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
        /// <returns>ResponseDto</returns>
        ResponseDto<BatchUpdateBucketsResponseDto> BatchUpdateBuckets(BatchUpdateBucketsRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Generate the payment of an account with points
        /// </summary>
        /// <param name="request">Values necessary to process the operation.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Operation data.</returns>
        PaymentOperationResponseDto CreatePaymentWithPoints(CreatePaymentWithPointsRequestDto request, IDbTransaction transaction);

        /// <summary>
        /// Cancel the payment from an account with points
        /// </summary>
        /// <param name="request">Values necessary to process the operation.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>Operation data.</returns>
        PaymentOperationResponseDto CancelPaymentWithPoints(CancelPaymentWithPointsRequestDto request, IDbTransaction transaction);
    }
}
