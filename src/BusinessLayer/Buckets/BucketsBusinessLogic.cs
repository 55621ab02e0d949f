/*
 * Applies the bucket rules on top of an injected data-access object, mapper, response manager and
 * logger. It reads bucket settings, profiles and balances, checks grant limits, computes won
 * amounts from coin-in, expires and empties balances, and pays or refunds with points. Most public
 * methods follow one shape: trace on entry, map the request to the data-access form, call the DAO,
 * map back, and trace on exit. On an exception they either log and rethrow, return false, or wrap
 * the message in a KO response. Operations, vouchers and movements are written through members
 * carried on the request DTOs, so callers must fill those members before calling. Every database
 * step runs on the caller's IDbTransaction, and nothing here commits or rolls back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Mappers.Interfaces;
using Bralavia.Buckets.Application.Services;
using Bralavia.Buckets.Application.Services.Interfaces;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Buckets.Application.Enums;
using Bralavia.Buckets.Application.DataAccessLayer.Interfaces;
using Bralavia.Buckets.Application.DataAccessLayer.Model;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Buckets.Application.Services.ExtensionsMethods;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets
{
    /// <summary>
    /// Holds no state of its own beyond the four collaborators set in the constructor; all per-call
    /// data arrives through parameters and request DTOs.
    /// </summary>
    public class BucketsBusinessLogic : IBucketsBusinessLogic
    {
        private readonly IExtendedLogger _logger;
        /// <summary>
        /// All data access goes through this DAO, and every call passes on the caller's transaction
        /// unchanged.
        /// </summary>
        private readonly IBucketsDao _bucketsDao;
        private readonly IBucketsMapper _bucketsMapper;
        private readonly IResponseManager _responseManager;

        /// <summary>
        /// Caps how many rows one expiry run reads, in both the manual and the automatic query, so
        /// one call to BucketsExpirationByInactivityDays sees at most this many bucket rows.
        /// </summary>
        private const int MAX_RECORDS_TO_EXPIRE = 500;

        /// <summary>
        /// Substituted for a zero base value in SetDeviceVisibility before the device flag is OR-ed
        /// in.
        /// </summary>
        public const ulong BaseBitFieldValue = 0xFFFFFFF8;
        /// <summary>
        /// Prefix of the failure text that ComputeWonBuckets(request, bucketId, transaction)
        /// returns when the inner computation fails; the current time from WGDB.Now is appended
        /// after it.
        /// </summary>
        private const string EXCEPTION_WCP_BUCKETS_UPDATE_TASK = "Exception into class WCP_BucketsUpdate.";

        /// <summary>
        /// The parameter order differs from the field order: the mapper comes before the DAO, so
        /// positional wiring must follow this signature.
        /// </summary>
        public BucketsBusinessLogic(IExtendedLogger logger, IBucketsMapper bucketsMapper, IBucketsDao bucketsDao,
            IResponseManager responseManager)
        {
            _logger = logger;
            _bucketsDao = bucketsDao;
            _bucketsMapper = bucketsMapper;
            _responseManager = responseManager;
        }

        #region Public

        /// <summary>
        /// Hands off to the DAO method of the same name and reports only whether it threw. It
        /// returns true after a normal return and false after logging any exception, so no other
        /// outcome of the DAO is visible here.
        /// </summary>
        public Boolean BucketsCustomerIdEmpty(IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.BucketsCustomerIdEmpty()");

                _bucketsDao.BucketsCustomerIdEmpty(transaction);

                _logger.Trace("Leave BucketsBusinessLogic.BucketsCustomerIdEmpty(). Return: 'true'");
                return true;
            }
            catch (System.Exception ex)
            {
                _logger.Exception(ex);

                return false;
            }
        }

        /// <summary>
        /// Classifies a bucket type as counted in whole units or in money. Point-like types map to
        /// Units and the listed credit and comp types map to Currency. Any other value, including
        /// Unknown or a number outside the enum, also falls to Currency, so a type not added to the
        /// first group is formatted as money. GetLimitByDay, GetLimitByPlayer and SetCurrencyValue
        /// all depend on this choice.
        /// </summary>
        public BucketUnits GetBucketUnits(BucketType bucketType)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.GetBucketUnits(bucketType: {bucketType})");

                BucketUnits bucketUnits;

                switch (bucketType)
                {
                    case BucketType.Points:
                    case BucketType.RankingLevelPoints:
                    case BucketType.Comp1:
                    case BucketType.RankingLevelPointsGenerated:
                    case BucketType.RankingLevelPointsDiscretional:
                        bucketUnits = BucketUnits.Units;
                        break;

                    case BucketType.Credit:
                    case BucketType.CreditNonRedeemable:
                    case BucketType.Comp2:
                    case BucketType.Comp3:
                    case BucketType.PromotionTwoCreditNonRedeemable:
                        bucketUnits = BucketUnits.Currency;
                        break;

                    default:
                        bucketUnits = BucketUnits.Currency;
                        break;
                }

                _logger.Trace("Leave BucketsBusinessLogic.GetBucketUnits(). Return: '" + bucketUnits.ToString() + "'");
                return bucketUnits;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// True only when every bit of the device flag is also set in the stored value. With device
        /// 4 and databaseValue 6, 4 &amp; 6 = 4, so the result is true; with databaseValue 3, 4
        /// &amp; 3 = 0, so it is false. A flag with several bits needs all of them set.
        /// </summary>
        public Boolean ReadDeviceVisibility(Int64 databaseValue, BucketVisibility device)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.ReadDeviceVisibility(databaseValue: \r\n                       " + databaseValue.ToString() + ", device: " + device.ToString() + ")");

                var result = ((Int64)(device) & databaseValue) == (Int64)device;

                _logger.Trace("Leave BucketsBusinessLogic.ReadDeviceVisibility(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Returns a bit field with the device flag added. A base of zero is first replaced by
        /// BaseBitFieldValue. With status true the flag is OR-ed onto that base; with status false
        /// the base is returned as it stands after the substitution.
        /// </summary>
        public UInt64 SetDeviceVisibility(UInt64 baseValue, BucketVisibility device, Boolean status)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.SetDeviceVisibility(baseValue:  \r\n                    " + baseValue.ToString() + ", device: " + device.ToString() + ", status: " + status.ToString() + ")");

                if (baseValue == 0)
                {
                    baseValue = BaseBitFieldValue;
                }

                UInt64 result;
                if (status)
                {
                    // The flag is narrowed to UInt32 and then widened for the OR, so bits of the
                    // base above 32 are kept as they are, and the flag can only set bits in the
                    // lower 32.
                    result = baseValue | (UInt32)device;
                }
                else
                {
                    result = baseValue;
                }

                _logger.Trace("Leave BucketsBusinessLogic.SetDeviceVisibility(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Returns fixed capability flags per bucket id without reading the database; the
        /// transaction parameter is not used. Each case sets only the flags it lists, and every
        /// other flag keeps whatever the new DTO starts with. Ids with no case, such as
        /// RankingLevelPoints, get the DTO untouched.
        /// </summary>
        public BucketPropertiesResponseDto GetProperties(BucketId bucketId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.GetProperties(bucketId: " + bucketId.ToString() + ")");

                var properties = new BucketPropertiesResponseDto();

                switch (bucketId)
                {
                    case BucketId.Points:
                        {
                            properties.GuiCanAdd = true;
                            properties.GuiCanSet = true;
                            properties.GuiCanSub = true;
                            properties.CashierCanAdd = true;
                            properties.CashierCanSub = true;
                            properties.GuiExpirationCanEnabled = true;
                        }

                        break;

                    // The empty cases fall through, so Comp1, Comp2, Comp3, CreditNr and CreditRe
                    // all share the block below. That block differs from Points only in also
                    // allowing the bucket to be disabled.
                    case BucketId.Comp1:

                    case BucketId.Comp2:
                    case BucketId.Comp3:

                    case BucketId.CreditNr:

                    case BucketId.CreditRe:
                        {
                            properties.CanDisable = true;
                            properties.GuiCanAdd = true;
                            properties.GuiCanSet = true;
                            properties.GuiCanSub = true;
                            properties.CashierCanAdd = true;
                            properties.CashierCanSub = true;
                            properties.GuiExpirationCanEnabled = true;
                        }

                        break;

                    // Differs from Points by also letting the cashier set the value directly.
                    case BucketId.RankingLevelPointsDiscretional:
                        {
                            properties.GuiCanAdd = true;
                            properties.GuiCanSet = true;
                            properties.GuiCanSub = true;
                            properties.CashierCanAdd = true;
                            properties.CashierCanSet = true;
                            properties.CashierCanSub = true;
                            properties.GuiExpirationCanEnabled = true;
                        }
                        break;

                    // Generated ranking points get no add, set or subtract rights from this
                    // overload, only the disable and expiration flags.
                    case BucketId.RankingLevelPointsGenerated:
                        {
                            properties.CanDisable = true;
                            properties.GuiExpirationCanEnabled = true;
                        }
                        break;
                }

                _logger.Trace("Leave BucketsBusinessLogic.GetProperties(). Return: '" + properties.ToString() + "'");
                return properties;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Starts from the profile's stored settings mapped into properties, then forces per-bucket
        /// overrides. The profile comes from GetBucketByProfile, which falls back to a
        /// full-permission entry when the profile has no row for this bucket. LCD and promobox
        /// visibility are always switched off here, whatever the profile holds. Bucket ids with no
        /// case keep the mapped values unchanged.
        /// </summary>
        public BucketPropertiesResponseDto GetProperties(BucketId bucketId, Int64 profileId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.GetProperties(bucketId:  \r\n          " + bucketId.ToString() + ", profileId: " + profileId.ToString() + ")");
                var bucketProfile = GetBucketByProfile(bucketId, profileId, transaction);
                var properties = _bucketsMapper.Map(bucketProfile);

                properties.VisibleLcdEnabled = false;
                properties.VisiblePromoboxEnabled = false;

                switch (bucketId)
                {
                    // Points and discretional ranking points can never be disabled but always
                    // allow expiration; their add, set and subtract rights stay as mapped from the
                    // profile.
                    case BucketId.Points:
                    case BucketId.RankingLevelPointsDiscretional:

                        properties.CanDisable = false;
                        properties.GuiExpirationCanEnabled = true;
                        break;

                    // Generated ranking points become read-only for both the GUI and the cashier,
                    // whatever permissions the profile grants.
                    case BucketId.RankingLevelPointsGenerated:

                        properties.GuiCanAdd = false;
                        properties.GuiCanSet = false;
                        properties.GuiCanSub = false;

                        properties.CashierCanAdd = false;
                        properties.CashierCanSet = false;
                        properties.CashierCanSub = false;

                        properties.CanDisable = true;
                        properties.GuiExpirationCanEnabled = true;

                        break;

                    // Plain ranking level points keep their mapped add, set and subtract rights,
                    // but they can be neither disabled nor given an expiration.
                    case BucketId.RankingLevelPoints:

                        properties.CanDisable = false;
                        properties.GuiExpirationCanEnabled = false;
                        break;
                }

                _logger.Trace("Leave BucketsBusinessLogic.GetProperties(). Return: '" + properties.ToString() + "'");
                return properties;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Builds the readable audit text for a profile by filling the STR_AUDIT_BUCKET_PROFILE
        /// resource with five values in this order: the add, set and subtract permissions as yes/no
        /// resource strings, then the daily limit, then the per-player limit. The placeholders in
        /// that resource must follow this argument order. A null profile throws before the entry
        /// trace and is logged and rethrown by the catch.
        /// </summary>
        public String AuditBucketProfile(BucketProfileResponseDto bucketProfile)
        {
            try
            {
                #region Check request

                if (bucketProfile == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(AuditBucketProfile)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.AuditBucketProfile(bucketProfile: " + bucketProfile.ToString());

                var detail = String.Format(Resource.String("STR_AUDIT_BUCKET_PROFILE"),
                  bucketProfile.PermissionAdd ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO"),
                  bucketProfile.PermissionSet ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO"),
                  bucketProfile.PermissionSubtract ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO"),
                  GetLimitByDay(bucketProfile),
                  GetLimitByPlayer(bucketProfile));

                _logger.Trace("Leave BucketsBusinessLogic.AuditBucketProfile(). Return: '" + detail + "'");
                return detail;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Formats the daily limit for the audit text, where 0 means no limit and prints the
        /// unlimited resource string. Otherwise the unit of the bucket type decides the format:
        /// Currency for money buckets, or a truncating Int64 cast for unit buckets. For example, a
        /// limit of 150.7 on a points bucket prints as 150.
        /// </summary>
        private string GetLimitByDay(BucketProfileResponseDto bucketProfile)
        {
            string limitByDay;
            if (bucketProfile.LimitByDay == 0)
            {
                limitByDay = Resource.String("STR_AUDIT_BUCKET_PROFILE_UNLIMITED");
            }
            else if (GetBucketUnits(bucketProfile.BucketType) == BucketUnits.Currency)
            {
                limitByDay = ((Currency)bucketProfile.LimitByDay).ToString();
            }
            else
            {
                limitByDay = ((Int64)bucketProfile.LimitByDay).ToString();
            }

            return limitByDay;
        }

        /// <summary>
        /// Same rule as GetLimitByDay, applied to the per-player limit.
        /// </summary>
        private string GetLimitByPlayer(BucketProfileResponseDto bucketProfile)
        {
            string limitByPlayer;
            if (bucketProfile.LimitByPlayer == 0)
            {
                limitByPlayer = Resource.String("STR_AUDIT_BUCKET_PROFILE_UNLIMITED");
            }
            else if (GetBucketUnits(bucketProfile.BucketType) == BucketUnits.Currency)
            {
                limitByPlayer = ((Currency)bucketProfile.LimitByPlayer).ToString();
            }
            else
            {
                limitByPlayer = ((Int64)bucketProfile.LimitByPlayer).ToString();
            }

            return limitByPlayer;
        }

        /// <summary>
        /// Looks the bucket up among all rows stored for the profile. The loop never breaks, so
        /// when several rows carry the same bucket id the last one wins. When none matches,
        /// BucketProfile builds a default entry with every permission granted, so a normal return
        /// always carries a profile.
        /// </summary>
        public BucketProfileResponseDto GetBucketByProfile(BucketId bucketId, Int64 profileId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.GetBucketByProfile(bucketId: {bucketId}, profileId: {profileId})");

                BucketProfileResponseDto result = null;
                var bucketsByProfileList = GetBucketsByProfile(profileId, transaction);
                foreach (var bucketByProfile in bucketsByProfileList)
                {
                    if (bucketByProfile.BucketId == bucketId)
                    {
                        result = bucketByProfile;
                    }
                }

                if (result == null)
                {
                    result = BucketProfile(bucketId, profileId, transaction);
                }

                _logger.Trace("Leave BucketsBusinessLogic.GetBucketByProfile(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Builds a default profile entry from the bucket's general information. It maps
        /// GetBucketInfo's DataOut, then forces the bucket id and profile id, and sets the add, set
        /// and subtract permissions to true. Nothing is written to the database; the entry exists
        /// only in memory.
        /// </summary>
        public BucketProfileResponseDto BucketProfile(BucketId bucketId, Int64 idProfile, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.BucketProfile(bucketId: {bucketId}, idProfile: {idProfile})");

                var responseMaxPermission = GetBucketInfo(bucketId, transaction);

                var result = _bucketsMapper.Map(responseMaxPermission.DataOut);
                result.BucketId = bucketId;
                result.PermissionAdd = true;
                result.PermissionSet = true;
                result.PermissionSubtract = true;
                result.ProfileId = idProfile;

                _logger.Trace("Leave BucketsBusinessLogic.BucketProfile(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Reads every bucket row stored for a profile and maps the rows to response DTOs;
        /// exceptions are logged and rethrown.
        /// </summary>
        public IList<BucketProfileResponseDto> GetBucketsByProfile(Int64 profileId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.GetBucketsByProfile(profileId: {profileId})");

                var responseList = _bucketsDao.GetBucketsByProfile(profileId, transaction);
                var bucketNameList = _bucketsMapper.Map(responseList);
                _logger.Trace("Leave BucketsBusinessLogic.GetBucketsByProfile(). Return: '" + bucketNameList.ToJson() + "'");
                return bucketNameList;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Runs the daily bucket emptying at most once per opening; the caller must store the
        /// returned date and pass it back next time. Example: last emptying yesterday at 08:00 and
        /// today's opening at 08:00 means yesterday's value is below today's, so the DAO empties
        /// the buckets and today's 08:00 is returned. A second call with that value returns it
        /// unchanged and empties nothing.
        /// </summary>
        public ResponseDto<DateTime> BucketsEmpty(DateTime dailyBucketsEmpty, DateTime todayOpening, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.BucketsEmpty(dailyBucketsEmpty: \r\n           {dailyBucketsEmpty}, todayOpening: {todayOpening})");

                // An equal value counts as already done, so the call that stored todayOpening does
                // not repeat the emptying.
                if (dailyBucketsEmpty >= todayOpening)
                {
                    _logger.Trace("Leave BucketsBusinessLogic.BucketsEmpty(). Return: '" + dailyBucketsEmpty.ToString() + "'");
                    return _responseManager.ResultOK(dailyBucketsEmpty);
                }

                _bucketsDao.BucketsEmpty(transaction);

                dailyBucketsEmpty = todayOpening;
                var result = _responseManager.ResultOK(dailyBucketsEmpty);

                _logger.Trace("Leave BucketsBusinessLogic.BucketsEmpty(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                // On failure no date is advanced; the KO response carries only the exception
                // message.
                return _responseManager.ResultKO<DateTime>(exception.Message);
            }
        }

        /// <summary>
        /// Empties one batch through the DAO and returns true when at least one row was processed.
        /// False covers both an empty batch and a logged exception, so a caller that loops until
        /// false cannot tell the two apart.
        /// </summary>
        public bool BatchBucketsEmpty(int batchSize, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.BatchBucketsEmpty(batchSize: {batchSize}");

                var processedRows = _bucketsDao.BatchBucketsEmpty(batchSize, transaction);
                _logger.Trace($"Leave BucketsBusinessLogic.BatchBucketsEmpty(). Return: '{processedRows > 0}'");
                return processedRows > 0;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return false;
            }
        }

        /// <summary>
        /// Reads the rows for the manual study-period mode, capped at MAX_RECORDS_TO_EXPIRE, and
        /// maps them to response DTOs.
        /// </summary>
        private IList<BucketsToExpireResponseDto> ReadBucketsToExpireManual(IDbTransaction transaction)
        {
            // The maximum amount of records has been limited to 500 
            var bucketsList = _bucketsDao.ReadBucketsToExpireManual(MAX_RECORDS_TO_EXPIRE, transaction);
            return _bucketsMapper.Map(bucketsList);
        }



        /// <summary>
        /// Automatic-mode counterpart of ReadBucketsToExpireManual, with the same row cap.
        /// </summary>
        private IList<BucketsToExpireResponseDto> ReadBucketsToExpireAutomatic(IDbTransaction transaction)
        {
            // The maximum amount of records has been limited to 500 
            var bucketsToExpireList = _bucketsDao.ReadBucketsToExpireAutomatic(MAX_RECORDS_TO_EXPIRE, transaction);
            return _bucketsMapper.Map(bucketsToExpireList);
        }

        /// <summary>
        /// Expires each listed customer bucket and records the expiry; zero-value rows are skipped.
        /// Outside the center, each row first updates the balance through UpdateCustomerBucket with
        /// the Expire operation. If the account exists, it then records an operation, an account
        /// movement from the old value down to zero, and a cashier movement. In the center only the
        /// account movement is written, with operation id 0. Any failed write returns false at
        /// once, leaving earlier rows' writes in the caller's transaction.
        /// </summary>
        private Boolean ProcessBucketsToExpire(BucketsExpirationByInactivityDaysRequestDto request, IDbTransaction transaction)
        {
            var reason = Resource.String("STR_BUCKET_HAS_EXPIRED");

            BucketId bucketId;
            Int64 accountId;
            // prevAccountId and operationId let adjacent rows of the same account share one
            // operation: a new operation is inserted only when the account differs from the last
            // processed row's. Rows of one account that are not adjacent therefore get separate
            // operations.
            Int64 prevAccountId = -1;
            Int64 operationId = -1;
            decimal initialValue;
            MovementType movementType;
            CASHIER_MOVEMENT cashierMovementType;
            OperationCode operationCode;

            foreach (var item in request.CustomerBucketsToExpire)
            {
                // The row's value is the balance being expired. It becomes both the movement's
                // initial balance and its subtracted amount, and the final balance is always 0.
                initialValue = item.Value;

                if (initialValue == 0)
                {
                    continue;
                }

                bucketId = (BucketId)item.BucketId;
                accountId = item.CustomerId;
                operationCode = OperationCode.BUCKETS_EXPIRED;

                // Movement codes are the enum's numeric value plus the bucket id, giving each
                // bucket its own code. GetBucketId recovers the id as the remainder modulo 100,
                // which matches only while the base is a multiple of 100 and the id is below 100.
                movementType = (MovementType)(((Int32)MovementType.BucketsExpired) + ((Int32)bucketId));

                cashierMovementType = (CASHIER_MOVEMENT)(((Int32)CASHIER_MOVEMENT.BUCKETS_EXPIRED) + ((Int32)bucketId));

                #region Not Center

                // Non-center path. A missing cashier session ends the whole run with false, even
                // after rows that were already handled.
                if (!request.IsCenter)
                {
                    if (request.CashierSessionInfo == null)
                    {
                        return false;
                    }

                    var updateCustomerBucket = UpdateCustomerBucket(new UpdateCustomerBucketRequestDto
                    {
                        AccountId = accountId,
                        BucketId = bucketId,
                        Operation = BucketOperation.Expire,
                        Value = initialValue,
                        UpdateCustomerBucketAmount = true,
                        UpdateCustomerBucketByGamingDay = true
                    }, transaction);

                    // When the update reports an old value that differs from the one read for
                    // expiry, the row is skipped. No operation or movement is written for it, and
                    // prevAccountId is left unchanged.
                    if (updateCustomerBucket.OldValue != initialValue)
                    {
                        continue;
                    }

                    // Movements are written only for accounts that still exist. For any other
                    // account the bucket update above has already happened, and nothing else is
                    // recorded.
                    if (request.ExistsAccount(item.CustomerId, transaction))
                    {
                        if (accountId != prevAccountId)
                        {
                            // The operation amount is 0; the expired amount is carried by the
                            // movements written below.
                            operationId = request.InsertOperation(new InsertOperationRequestDto()
                            {
                                AccountId = accountId,
                                CashierSessionId = request.CashierSessionInfo == null ? 0 : request.CashierSessionInfo.CashierSessionId,
                                Amount = 0,
                                OperationCode = operationCode,
                            }, transaction);
                        }

                        // -1 is the starting value before any operation exists, and it ends the
                        // run with false here.
                        if (operationId == -1)
                        {
                            return false;
                        }

                        // The explicit cast on null selects the overload that takes a
                        // CashierSessionInfoDto instead of the one that takes a nullable Int32,
                        // which a bare null would make ambiguous. That overload calls the
                        // CreateAccountMovementsSessionInfo member copied from the expiry request.
                        if (!CreateAccountMovements(new CreateAccountMovementsRequestDto
                        {
                            MovementType = movementType,
                            OperationId = operationId,
                            InitBalance = initialValue,
                            AddAmount = 0,
                            SubAmount = initialValue,
                            FinalBalance = 0,
                            AccountId = accountId,
                            Reason = reason,
                            CreateAccountMovementsSessionInfo = request.CreateAccountMovementsSessionInfo,
                        }, (CashierSessionInfoDto)null, transaction))
                        {
                            return false;
                        }

                        // The cashier movement uses account id 0 and empty track data, and records
                        // the full expired value as its amount.
                        if (!CreateCashierMovements(new CreateCashierMovementsRequestDto()
                        {
                            CashierMovement = cashierMovementType,
                            OperationId = operationId,
                            AccountId = 0,
                            Amount = initialValue,
                            Reason = reason,
                            TrackData = string.Empty,
                            CreateCashierMovements = request.CreateCashierMovements,
                        }, null, transaction))
                        {
                            return false;
                        }
                    }
                }

                #endregion

                #region Center

                else
                {
                    // Center path: no cashier session check, existence check or balance update
                    // happens here. Only an account movement with operation id 0 is written,
                    // through the overload without a session.
                    operationId = 0;

                    if (!CreateAccountMovements(new CreateAccountMovementsRequestDto
                    {
                        MovementType = movementType,
                        OperationId = operationId,
                        InitBalance = initialValue,
                        AddAmount = 0,
                        SubAmount = initialValue,
                        FinalBalance = 0,
                        AccountId = accountId,
                        Reason = reason,
                        CreateAccountMovementsWithoutSession = request.CreateAccountMovementsWithoutSession,
                    }, transaction))
                    {
                        return false;
                    }
                }

                #endregion

                // Updated only for rows that reach this point, so zero-value rows and mismatched
                // rows do not affect how operations are grouped.
                prevAccountId = accountId;
            }

            return true;
        }

        /// <summary>
        /// Entry point for expiry by inactivity. IsStudyPeriodManual picks which reader fills the
        /// list. The rows are then mapped onto request.CustomerBucketsToExpire, replacing whatever
        /// the caller put there, and ProcessBucketsToExpire does the work. An empty list returns
        /// true, a processing failure returns false after logging an error, and a null request or
        /// any exception is logged and returns false instead of propagating.
        /// </summary>
        public bool BucketsExpirationByInactivityDays(BucketsExpirationByInactivityDaysRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(BucketsExpirationByInactivityDays)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.BucketsExpirationByInactivityDays(request: " + request.ToString() + ")");

                IList<BucketsToExpireResponseDto> bucketsToExpireList;

                if (request.IsStudyPeriodManual)
                {
                    bucketsToExpireList = ReadBucketsToExpireManual(transaction);
                }
                else
                {
                    bucketsToExpireList = ReadBucketsToExpireAutomatic(transaction);
                }

                // Having nothing to expire counts as success, and the request's own list is left
                // as the caller set it.
                if (bucketsToExpireList.Count == 0)
                {
                    _logger.Trace("Leave BucketsBusinessLogic.BucketsExpirationByInactivityDays(). Return: 'true'");
                    return true;
                }

                request.CustomerBucketsToExpire = _bucketsMapper.Map(bucketsToExpireList);

                if (!ProcessBucketsToExpire(request, transaction))
                {
                    _logger.Error($"{nameof(BucketsBusinessLogic)}.{nameof(BucketsExpirationByInactivityDays)}(). ProcessBucketsExpired() failed");
                    _logger.Trace("Leave BucketsBusinessLogic.BucketsExpirationByInactivityDays(). Return: 'false'");
                    return false;
                }

                _logger.Trace("Leave BucketsBusinessLogic.BucketsExpirationByInactivityDays(). Return: 'true'");
                return true;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return false;
            }
        }

        /// <summary>
        /// Asks the DAO whether the two buckets share configuration; this layer adds only tracing,
        /// and exceptions are logged and rethrown.
        /// </summary>
        public Boolean BucketsHaveSameConfiguration(BucketId bucketId1, BucketId bucketId2, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.BucketsHaveSameConfiguration(bucketId1: \r\n            {(long)bucketId1}, bucketId2: {(long)bucketId2})");

                var result = _bucketsDao.BucketsHaveSameConfiguration(bucketId1, bucketId2, transaction);

                _logger.Trace("Leave BucketsBusinessLogic.BucketsHaveSameConfiguration(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Turns a bucket credit into a promotion on the account, in this order: pick the promotion
        /// type from the bucket id, read the promotion through the request, and insert a
        /// PROMOTION_AUTO_CASH_IN operation. It then adds the promotion with the credit as reward
        /// and sets the bucket to the credit value through UpdateCustomerBucketLoyalty. Each failed
        /// step returns false, and earlier writes stay in the caller's transaction. Exceptions,
        /// including the one for a null request, are logged and rethrown.
        /// </summary>
        public Boolean InsertPromotionToAccount(InsertPromotionToAccountRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(InsertPromotionToAccount)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace($"Enter BucketsBusinessLogic.{nameof(InsertPromotionToAccount)}(request: {request.ToString()})");

                #region if request.BucketCredit <= 0, return

                // A credit of zero or less means there is nothing to do and counts as success, so
                // no session or promotion is needed for it.
                if (request.BucketCredit <= 0)
                {
                    _logger.Trace($"Leave BucketsBusinessLogic.{nameof(InsertPromotionToAccount)}(). Return: 'true'");
                    return true;
                }

                #endregion

                #region if cashier session is null, return

                // A positive credit needs a cashier session, whose id goes on the operation.
                // Without one the method logs an error and returns false before writing anything.
                if (request.CashierSession == null)
                {
                    _logger.Error($"{nameof(BucketsBusinessLogic)}.{nameof(InsertPromotionToAccount)}(). request.CashierSession is null");
                    _logger.Trace($"Leave BucketsBusinessLogic.{nameof(InsertPromotionToAccount)}(). Return: 'false'");
                    return false;
                }

                #endregion

                Int64 operationId;
                RechargeInputParametersDto inputParameters;
                AccountPromotionDto accountPromotion;
                PROMOTION_TYPE promotionType;

                // Only the two credit buckets can be converted. Any other bucket id logs an error
                // and returns false before anything is written.
                switch (request.BucketId)
                {
                    case BucketId.CreditNr:
                        promotionType = PROMOTION_TYPE.PROMOTION_TYPE_POINTS_TO_CREDIT;
                        break;
                    case BucketId.CreditRe:
                        promotionType = PROMOTION_TYPE.PROMOTION_TYPE_POINTS_TO_CREDIT_RE;
                        break;

                    default:
                        _logger.Error($"{nameof(BucketsBusinessLogic)}.{nameof(InsertPromotionToAccount)}()." +
                                      $" Invalid promotion type. {nameof(request.BucketId)}: \r\n                {(long)request.BucketId}");
                        _logger.Trace($"Leave BucketsBusinessLogic.{nameof(InsertPromotionToAccount)}(). Return: 'false'");
                        return false;
                }

                // The promotion is read through a member of the request; an unsuccessful read
                // returns false without an error log at this level.
                var readPromotionData = request.ReadPromotionData(promotionType, transaction);

                if (!readPromotionData.Success)
                {
                    _logger.Trace($"Leave BucketsBusinessLogic.{nameof(InsertPromotionToAccount)}(). Return: 'false'");
                    return false;
                }

                accountPromotion = readPromotionData.DataOut;

                // The operation carries amount 0 and links the promotion id; the credit itself
                // travels in the AddPromotion call below.
                operationId = request.InsertOperation(new InsertOperationRequestDto()
                {
                    AccountId = request.AccountInfo.AccountId,
                    OperationCode = OperationCode.PROMOTION_AUTO_CASH_IN,
                    CashierSessionId = request.CashierSession.CashierSessionId,
                    Amount = 0,
                    PromotionId = accountPromotion.Id
                }, transaction);

                // This path treats an operation id of 0 as a failed insert and stops before the
                // promotion is added.
                if (operationId == 0)
                {
                    _logger.Trace($"Leave BucketsBusinessLogic.{nameof(InsertPromotionToAccount)}(). Return: 'false'");
                    return false;
                }

                // Recharge inputs for the promotion: the card counts as paid at price 0, and no
                // vouchers are generated.
                inputParameters = new RechargeInputParametersDto();
                inputParameters.AccountId = request.AccountInfo.AccountId;
                inputParameters.AccountLevel = request.AccountInfo.HolderLevel;
                inputParameters.CardPaid = true;
                inputParameters.CardPrice = 0;
                inputParameters.GenerateVouchers = false;

                // The credit is passed both as the promotion reward and as the bucket credit, with
                // nothing counted as spent.
                var addPromotion = request.AddPromotion(new AddPromotionRequestDto()
                {
                    InputParameters = inputParameters,
                    OperationId = operationId,
                    PromotionId = accountPromotion.Id,
                    PromotionReward = request.BucketCredit,
                    SpentUsed = 0,
                    BucketCredit = request.BucketCredit,
                    TerminalId = request.TerminalId,
                    TerminalName = request.TerminalName
                }, transaction);

                if (!addPromotion.Success)
                {
                    _logger.Trace($"Leave BucketsBusinessLogic.{nameof(InsertPromotionToAccount)}(). Return: 'false'");
                    return false;
                }

                // The bucket is set to BucketCredit only after the promotion is added; a failed
                // bucket update returns false.
                var updateBucket = UpdateCustomerBucketLoyalty(new UpdateCustomerBucketRequestDto()
                {
                    AccountId = request.AccountInfo.AccountId,
                    BucketId = request.BucketId,
                    InitialValue = request.BucketCreditInitialValue,
                    Operation = BucketOperation.Set,
                    Value = request.BucketCredit,
                    UpdateCustomerBucketAmount = true,
                    UpdateCustomerBucketByGamingDay = true,
                    GamingDay = request.GamingDay,
                    ParamBuckets = request.ParamBuckets
                }, transaction);

                // Status false from the loyalty update, which also covers an exception inside it,
                // ends with false after the operation and the promotion have already been written.
                if (!updateBucket.Status)
                {
                    _logger.Trace($"Leave BucketsBusinessLogic.{nameof(InsertPromotionToAccount)}(). Return: 'false'");
                    return false;
                }

                _logger.Trace($"Leave BucketsBusinessLogic.{nameof(InsertPromotionToAccount)}(). Return: 'true'");

                return true;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Sums one multiplier per bucket in request.Buckets for a single account and terminal.
        /// Each bucket is mapped to a calculation request, given the account and terminal ids, and
        /// evaluated by request.GetCalculatedMultiplier. Anonymous or virtual accounts skip the
        /// loop and get 0, as does an empty bucket list. Example: multipliers of 1.5 and 2 add up
        /// to 3.5.
        /// </summary>
        public Currency GetInSessionMultiplier(GetInSessionMultiplierRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(GetInSessionMultiplier)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace($"Enter BucketsBusinessLogic.GetInSessionMultiplier(request : {request.ToString()})");

                Currency result = 0;

                if (!request.IsAnonymousOrVirtual)
                {
                    foreach (BucketDto bucketDto in request.Buckets)
                    {
                        var getCalculatedMultiplierRequestDto = _bucketsMapper.Map(bucketDto);
                        getCalculatedMultiplierRequestDto.AccountId = request.AccountId;
                        getCalculatedMultiplierRequestDto.TerminalId = request.TerminalId;

                        result += request.GetCalculatedMultiplier(getCalculatedMultiplierRequestDto, transaction);
                    }
                }

                _logger.Trace($"Leave BucketsBusinessLogic.GetInSessionMultiplier(). Return: '{result}'.");

                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Maps the request and has the DAO update the profile's bucket settings. It returns true
        /// when no exception occurred and false after logging one, including for a null request.
        /// </summary>
        public Boolean UpdateBucketByProfile(UpdateBucketByProfileRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check Request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(UpdateBucketByProfile)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.UpdateBucketByProfile(request: " + request.ToString() + ")");

                _bucketsDao.UpdateBucketByProfile(_bucketsMapper.Map(request), transaction);

                _logger.Trace("Leave BucketsBusinessLogic.UpdateBucketByProfile(). Return: 'true'");
                return true;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return false;
            }
        }

        /// <summary>
        /// Decides whether granting request.AmountToGrant would break the profile's daily or
        /// per-player limit, where 0 means unlimited. Checks run in order and the first one that
        /// trips returns. Both limits at 0 allows the grant; a failed amount lookup blocks it with
        /// an empty message. Next, an amount already at or over the daily limit blocks, then the
        /// same for the player limit, then an amount larger than what is left of each limit.
        /// Example: daily limit 100, 80 granted, amount 30 leaves 20, and 30 &gt; 20 gives
        /// STR_BUCKET_LIMIT_WOULD_EXCEED_DAY.
        /// </summary>
        public IsBucketLimitExceededResponseDto IsBucketLimitExceeded(IsBucketLimitExceededRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(IsBucketLimitExceeded)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace($"Enter BucketsBusinessLogic.IsBucketLimitExceeded(request : {request.ToString()})");

                var result = new IsBucketLimitExceededResponseDto();

                decimal limitByDayAvailable, limitByPlayerAvailable;

                // When the profile has no row for this bucket, the limits come from the entry that
                // BucketProfile builds from the bucket's info.
                var bucketProfile = GetBucketByProfile(request.BucketId, request.ProfileId, transaction);

                // Limits are infinit, add the credits
                if (bucketProfile.LimitByDay == 0 && bucketProfile.LimitByPlayer == 0)
                {
                    result.IsBucketLimitExceeded = false;

                    _logger.Trace($"Leave BucketsBusinessLogic.IsBucketLimitExceeded(). Return: '{result}'.");
                    return result;
                }

                var responseCurrentAmountSummary = GetCurrentAmountGranted(_bucketsMapper.Map(request), transaction);

                // A failed lookup of current totals is reported as exceeded, which blocks the
                // grant, with an empty message instead of a resource text.
                if (!responseCurrentAmountSummary.Success)
                {
                    result.Message = "";
                    result.IsBucketLimitExceeded = true;

                    _logger.Trace($"Leave BucketsBusinessLogic.IsBucketLimitExceeded(). Return: '{result}'.");
                    return result;
                }

                // Current amount granted today is greater or equal than the limit by day
                if (bucketProfile.LimitByDay > 0 && responseCurrentAmountSummary.DataOut.AmountGrantedDay >= bucketProfile.LimitByDay)
                {
                    result.Message = Resource.String("STR_BUCKET_LIMIT_EXCEEDED_DAY");
                    result.IsBucketLimitExceeded = true;

                    _logger.Trace($"Leave BucketsBusinessLogic.IsBucketLimitExceeded(). Return: '{result}'.");
                    return result;
                }

                // Current amount granted by player is greater or equal than the limit by player
                if (bucketProfile.LimitByPlayer > 0 && responseCurrentAmountSummary.DataOut.AmountGrantedPlayer >= bucketProfile.LimitByPlayer)
                {
                    result.Message = Resource.String("STR_BUCKET_LIMIT_EXCEEDED_PLAYER");
                    result.IsBucketLimitExceeded = true;

                    _logger.Trace($"Leave BucketsBusinessLogic.IsBucketLimitExceeded(). Return: '{result}'.");
                    return result;
                }

                // An amount exactly equal to what is left passes: daily limit 100, 70 granted and
                // amount 30 gives 30 > 30 false, so the grant is allowed.
                if (bucketProfile.LimitByDay > 0)
                {
                    limitByDayAvailable = bucketProfile.LimitByDay - responseCurrentAmountSummary.DataOut.AmountGrantedDay;

                    // Amount to grant is greater than the limit available
                    if (request.AmountToGrant > limitByDayAvailable)
                    {
                        result.Message = Resource.String("STR_BUCKET_LIMIT_WOULD_EXCEED_DAY");
                        result.IsBucketLimitExceeded = true;

                        _logger.Trace($"Leave BucketsBusinessLogic.IsBucketLimitExceeded(). Return: '{result}'.");
                        return result;
                    }
                }

                // The per-player remainder is checked only after the daily one has passed, so when
                // both would be exceeded the daily message is returned.
                if (bucketProfile.LimitByPlayer > 0)
                {
                    limitByPlayerAvailable = bucketProfile.LimitByPlayer - responseCurrentAmountSummary.DataOut.AmountGrantedPlayer;

                    // Amount to grant is greater than the limit available
                    if (request.AmountToGrant > limitByPlayerAvailable)
                    {
                        result.Message = Resource.String("STR_BUCKET_LIMIT_WOULD_EXCEED_PLAYER");
                        result.IsBucketLimitExceeded = true;

                        _logger.Trace($"Leave BucketsBusinessLogic.IsBucketLimitExceeded(). Return: '{result}'.");
                        return result;
                    }
                }

                result.IsBucketLimitExceeded = false;

                _logger.Trace($"Leave BucketsBusinessLogic.IsBucketLimitExceeded(). Return: '{result}'.");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Maps the request, has the DAO return the amounts already granted today and to the
        /// player, and wraps the mapped result in an OK response. A null request or any exception
        /// becomes a KO response carrying the message instead of an exception.
        /// </summary>
        public ResponseDto<GetCurrentAmountGrantedResponseDto> GetCurrentAmountGranted(
            GetCurrentAmountGrantedRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check Request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(GetCurrentAmountGranted)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace($"Enter BucketsBusinessLogic.GetCurrentAmountGranted(request: {request.ToString()})");

                var response = _bucketsDao.GetCurrentAmountGranted(_bucketsMapper.Map(request), transaction);

                var responseDto = _responseManager.ResultOK(_bucketsMapper.Map(response));

                _logger.Trace($"Leave BucketsBusinessLogic.GetCurrentAmountGranted(). Return: '{responseDto}'");
                return responseDto;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<GetCurrentAmountGrantedResponseDto>(exception.Message);
            }
        }

        /// <summary>
        /// Reads the bucket's configuration and names it from resources. The name comes from
        /// casting the bucket id to BucketType, which depends on both enums using the same number
        /// for the same bucket. Failures return a KO response with the exception message.
        /// </summary>
        public ResponseDto<BucketInfoResponseDto> GetBucketInfo(BucketId bucketId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter {nameof(BucketsBusinessLogic)}.{nameof(GetBucketInfo)}(bucketId: {(long)bucketId})");

                var response = _bucketsDao.GetBucketInfo(bucketId, transaction);

                var result = _bucketsMapper.Map(response);

                result.BucketName = GetBucketNameByType((BucketType)bucketId);

                var responseOk = _responseManager.ResultOK(result);

                _logger.Trace($"Leave {nameof(BucketsBusinessLogic)}.{nameof(GetBucketInfo)}(). Return: '{responseOk}'");

                return responseOk;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);

                return _responseManager.ResultKO<BucketInfoResponseDto>(exception.Message);
            }
        }

        /// <summary>
        /// Maps a bucket type to its localized display name. PromotionTwoCreditNonRedeemable takes
        /// its name from the promotion credit type list instead of a resource key. Unknown and any
        /// undefined value get the unknown resource string. There is no try block, so a failing
        /// resource lookup propagates to the caller.
        /// </summary>
        public string GetBucketNameByType(BucketType type)
        {
            _logger.Trace("Enter BucketsBusinessLogic.GetBucketNameByType(request: " + type.ToString() + ")");
            string result = string.Empty;

            switch (type)
            {
                case BucketType.Points:
                    result = Resource.String("STR_BUCKETS_TYPE_REDEMPTIONPOINTS");
                    break;

                case BucketType.RankingLevelPoints:
                    result = Resource.String("STR_BUCKETS_TYPE_RANKINGLEVELPOINTS");
                    break;

                case BucketType.CreditNonRedeemable:
                    result = Resource.String("STR_BUCKETS_TYPE_CREDIT_NR");
                    break;

                case BucketType.Credit:
                    result = Resource.String("STR_BUCKETS_TYPE_CREDIT_RE");
                    break;

                case BucketType.Comp1:
                    result = Resource.String("STR_BUCKETS_TYPE_COMP1_REDEMPTIONPOINTS");
                    break;

                case BucketType.Comp2:
                    result = Resource.String("STR_BUCKETS_TYPE_COMP2_CREDIT_NR");
                    break;

                case BucketType.Comp3:
                    result = Resource.String("STR_BUCKETS_TYPE_COMP3_CREDIT_RE");
                    break;

                case BucketType.RankingLevelPointsDiscretional:
                    result = Resource.String("STR_BUCKETS_TYPE_RANKINGLEVELPOINTS_DISCRETIONAL");
                    break;

                case BucketType.RankingLevelPointsGenerated:
                    result = Resource.String("STR_BUCKETS_TYPE_RANKINGLEVELPOINTS_GENERATED");
                    break;

                case BucketType.PromotionTwoCreditNonRedeemable:
                    result = AccountPromotionCreditTypes.GetName(ACCOUNT_PROMO_CREDIT_TYPE.NR2, "");
                    break;

                case BucketType.Unknown:
                default:
                    result = Resource.String("STR_BUCKETS_TYPE_UNKNOWN");
                    break;
            }

            _logger.Trace("Leave BucketsBusinessLogic.GetBucketNameByType(). Return: '" + result.ToString() + "'");
            return result;
        }

        /// <summary>
        /// Has the DAO return the bucket ids that match the mapped filter and wraps them in an OK
        /// response; exceptions become a KO response.
        /// </summary>
        public ResponseDto<IList<long>> GetBucketsId(GetBucketsIdRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check Request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(GetBucketsId)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.GetBucketsId(request: " + request.ToString() + ")");

                var daoBucketsId = _bucketsDao.GetBucketsId(_bucketsMapper.Map(request), transaction);

                var responseDto = _responseManager.ResultOK(daoBucketsId);

                _logger.Trace("Leave BucketsBusinessLogic.GetBucketsId(). Return: '" + responseDto.ToString() + "'");
                return responseDto;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<IList<long>>(exception.Message);
            }
        }

        /// <summary>
        /// Reads the account's buckets that are visible on the given terminal kind, passing the
        /// visibility flag to the DAO as its integer value. It then fills each row's display name
        /// from its id and its display value through SetCurrencyValue, using the row's own type.
        /// </summary>
        public ResponseDto<IList<GetBucketsByUserResponseDto>> GetBucketsByUser(long accountId, BucketVisibility terminal, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.GetBucketsByUser$@\r\n           (accountId: {accountId}, {nameof(terminal)}: {terminal.ToString()})");

                var result = _bucketsMapper.Map(_bucketsDao.GetBucketsByUser(accountId, (int)terminal, transaction));

                foreach (var bucket in result)
                {
                    // The id is cast to BucketType for the name, depending on the shared
                    // numbering, while the value format uses the BucketType the row already
                    // carries.
                    bucket.Name = GetBucketNameByType((BucketType)bucket.BucketId);
                    bucket.StrValue = SetCurrencyValue(bucket.Value, bucket.BucketType);
                }

                var responseOk = _responseManager.ResultOK(result);

                _logger.Trace($"Leave BucketsBusinessLogic.GetBucketsByUser(). Return: '{responseOk}'");

                return responseOk;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);

                return _responseManager.ResultKO<IList<GetBucketsByUserResponseDto>>(exception.Message);
            }
        }

        /// <summary>
        /// Strips the hundreds from a movement code: movement - (movement / 100) * 100, which
        /// equals movement % 100 for non-negative values. Example: 1203 / 100 = 12, 12 * 100 =
        /// 1200, and 1203 - 1200 = 3. A negative code gives a negative result, because integer
        /// division truncates toward zero.
        /// </summary>
        private int GetBucketId(int movement)
        {
            var hundreds = movement / 100;
            hundreds *= 100;
            return movement - hundreds;
        }

        /// <summary>
        /// Casts the movement enum to int, takes the bucket part and casts it back to BucketId.
        /// This matches the codes written elsewhere in this class only while they follow the
        /// base-plus-bucket-id layout.
        /// </summary>
        private BucketId GetBucketId(MovementType movementType)
        {
            return (BucketId)(GetBucketId((int)movementType));
        }

        /// <summary>
        /// Cashier counterpart of the overload above, with the same layout requirement.
        /// </summary>
        private BucketId GetBucketId(CASHIER_MOVEMENT cashierMovement)
        {
            return (BucketId)(GetBucketId((int)cashierMovement));
        }

        /// <summary>
        /// Reads every bucket's data row and replaces each name with the localized name for the id
        /// cast to BucketType, overwriting whatever name the mapper set.
        /// </summary>
        public ResponseDto<IList<BucketDataResponseDto>> GetBucketDataList(IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.GetBucketDataList()");

                var result = _bucketsMapper.Map(_bucketsDao.GetBucketDataList(transaction));
                foreach (var item in result)
                {
                    item.Name = GetBucketNameByType((BucketType)(item.Id));
                }

                _logger.Trace("Leave BucketsBusinessLogic.GetBucketDataList(). Return: '" + result.ToJson() + "'");
                return _responseManager.ResultOK(result);
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<IList<BucketDataResponseDto>>(exception.Message);
            }
        }

        /// <summary>
        /// Looks a name up in a list that is already loaded instead of in the database. The first
        /// row with a matching id wins, and no match gives an empty string. The list is cast to
        /// List&lt;BucketDataResponseDto&gt; to use FindAll, so callers must pass that concrete
        /// type. Any other IList implementation, or null, throws, and the exception is logged and
        /// rethrown.
        /// </summary>
        public string GetBucketName(int bucketId, IList<BucketDataResponseDto> data)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.GetBucketName(bucketId: {bucketId}, data: {data.ToJson()})");

                List<BucketDataResponseDto> matches = ((List<BucketDataResponseDto>)data).FindAll(element => element.Id == bucketId);

                string name = (matches.Count > 0) ? matches[0].Name : string.Empty;

                _logger.Trace("Leave BucketsBusinessLogic.GetBucketName(). Return: '" + name + "'");
                return name;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Reduces the cashier movement to a bucket id and returns the result of the BucketId
        /// overload, including its KO when the bucket does not exist.
        /// </summary>
        public ResponseDto<string> GetBucketName(CASHIER_MOVEMENT cashierMovement, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.GetBucketName(cashierMovement: " + cashierMovement.ToString() + ")");

                var result = GetBucketName(GetBucketId(cashierMovement), transaction);
                
                _logger.Trace("Leave BucketsBusinessLogic.GetBucketName(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<string>(exception.Message);
            }
        }

        /// <summary>
        /// Account-movement counterpart: the same reduction to a bucket id, then the BucketId
        /// overload.
        /// </summary>
        public ResponseDto<string> GetBucketName(MovementType movementType, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.GetBucketName(accountMovement: " + movementType.ToString() + ")");
                
                var bucketId = GetBucketId(movementType);

                var result = GetBucketName(bucketId, transaction);
                
                _logger.Trace("Leave BucketsBusinessLogic.GetBucketName(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<string>(exception.Message);
            }
        }

        /// <summary>
        /// The DAO call only reports whether the bucket exists; the name itself comes from
        /// resources through GetBucketNameByType, not from the database. A missing bucket gives a
        /// KO response with a fixed message.
        /// </summary>
        public ResponseDto<string> GetBucketName(BucketId bucketId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.GetBucketName(bucketId: {bucketId})");

                if (!_bucketsDao.GetBucketName(bucketId, transaction))
                {
                    var resultKo = _responseManager.ResultKO<string>("GetBucketName not found");
                    _logger.Trace($"Leave BucketsBusinessLogic.GetBucketName(). Return: '{resultKo}'");
                    return resultKo;
                }

                var result = _responseManager.ResultOK(GetBucketNameByType((BucketType)bucketId));
                _logger.Trace($"Leave BucketsBusinessLogic.GetBucketName(). Return: '{result}'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<string>(exception.Message);
            }
        }

        /// <summary>
        /// The movement overloads reduce the code to a bucket id and hand off to the BucketId
        /// overload, where the type is read from the DAO.
        /// </summary>
        public BucketType GetBucketType(MovementType movementType, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.GetBucketType(cashierMovement: " + movementType.ToString() + ")");

                var result = GetBucketType(GetBucketId(movementType), transaction);
                
                _logger.Trace("Leave BucketsBusinessLogic.GetBucketType(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        public BucketType GetBucketType(CASHIER_MOVEMENT cashierMovement, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.GetBucketType(cashierMovement: " + cashierMovement.ToString() + ")");

                var result = GetBucketType(GetBucketId(cashierMovement), transaction);
                
                _logger.Trace("Leave BucketsBusinessLogic.GetBucketType(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        public BucketType GetBucketType(BucketId bucketId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.GetBucketType(bucketId: {bucketId})");

                // The integer from the DAO is cast directly. A number outside the enum stays as it
                // is and falls to the default branches of GetBucketUnits and GetBucketNameByType.
                var result = (BucketType)_bucketsDao.GetBucketType((int)bucketId, transaction);

                _logger.Trace($"Leave BucketsBusinessLogic.GetBucketType(). Return: '{result}'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Formats a balance for display according to its bucket type. Unit buckets are truncated
        /// toward zero to a whole number; money buckets are truncated, not rounded, to two decimals
        /// and printed as Currency. Example: 12.789 prints as 12 for points and as the currency
        /// text of 12.78 for credit, and -1.5 on points prints -1. GetBucketUnits always returns
        /// one of the two units, so one branch always runs.
        /// </summary>
        public string SetCurrencyValue(decimal value, BucketType type)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.SetCurrencyValue \r\n                 (value: " + value.ToString() + ", type: " + type.ToString() + ")");

                string result = string.Empty;
                var bucketUnit = GetBucketUnits(type);

                if (bucketUnit == BucketUnits.Units)
                {
                    result = Math.Truncate(value).ToString();
                }

                if (bucketUnit == BucketUnits.Currency)
                {
                    // Multiplying by 100 before Truncate keeps two decimals: 12.789 * 100 =
                    // 1278.9, truncated to 1278, and divided by 100 gives 12.78.
                    var truncated = Math.Truncate(value * 100) / 100;
                    var currency = (Currency)truncated;
                    result = currency.ToString();
                }

                _logger.Trace("Leave BucketsBusinessLogic.SetCurrencyValue(). Return: '" + result.ToString() + "'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// True when at least one enabled bucket id exists, counted without the subset-level ids.
        /// It reads the list from GetBucketsId's DataOut, and any exception is logged and rethrown.
        /// </summary>
        public bool HasBucketsEnabled(IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.HasBucketsEnabled()");

                var haveBucketsEnabled = this.GetBucketsId(new GetBucketsIdRequestDto
                {
                    IncludeBucketSubsetLevel = false,
                    OnlyEnabledBuckets = true
                }, transaction).DataOut.Count > 0;
                
                _logger.Trace("Leave BucketsBusinessLogic.HasBucketsEnabled(). Return: '" + haveBucketsEnabled.ToString() + "'");
                return haveBucketsEnabled;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// The four CreateAccountMovements overloads share one pattern: check for null, trace, and
        /// pass the request to a member carried on the request itself, returning that member's
        /// bool. Each overload calls a different member; this one uses
        /// CreateAccountMovementsWithoutSession, so that member must be set on the request.
        /// Exceptions, including the one for a null request, are logged and turned into false.
        /// </summary>
        public Boolean CreateAccountMovements(CreateAccountMovementsRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(CreateAccountMovements)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.CreateAccountMovements(request: " + request.ToString() + ")");

                bool result = request.CreateAccountMovementsWithoutSession(request, transaction);
                _logger.Trace("Leave BucketsBusinessLogic.CreateAccountMovements(). Return: '" + result.ToString() + "'.");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return false;
            }
        }

        /// <summary>
        /// Forwards the optional update reason to CreateAccountMovementsUpdateReason; a null reason
        /// appears in the trace as the text null.
        /// </summary>
        public Boolean CreateAccountMovements(CreateAccountMovementsRequestDto request, Int32? bucketsUpdateReason,
            IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(CreateAccountMovements)}(). Null parameter 'request'");
                }

                #endregion

                var bucketsUpdateReasonDesc = bucketsUpdateReason == null ? "null" : bucketsUpdateReason.ToString();

                _logger.Trace("Enter BucketsBusinessLogic.CreateAccountMovements(request: " + request.ToString() + " \r\n             , bucketsUpdateReason: " + bucketsUpdateReasonDesc + ")");

                var result = request.CreateAccountMovementsUpdateReason(request, bucketsUpdateReason, transaction);
                _logger.Trace("Leave BucketsBusinessLogic.CreateAccountMovements(). Return: '" + result.ToString() + "'.");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return false;
            }
        }

        /// <summary>
        /// Uses CreateAccountMovementsSessionInfo with the given session, which may be null;
        /// ProcessBucketsToExpire passes an explicit null here.
        /// </summary>
        public Boolean CreateAccountMovements(CreateAccountMovementsRequestDto request, CashierSessionInfoDto cashierSession, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(CreateAccountMovements)}(). Null parameter 'request'");
                }

                #endregion

                var cashierSessionDesc = (cashierSession == null) ? "null" : cashierSession.ToString();

                _logger.Trace("Enter BucketsBusinessLogic.CreateAccountMovements(request: " + request.ToString() + " \r\n          , cashierSession: " + cashierSessionDesc + ")");

                var isOk = request.CreateAccountMovementsSessionInfo(request, cashierSession, transaction);
                _logger.Trace("Leave BucketsBusinessLogic.CreateAccountMovements(). Return: '" + isOk.ToString() + "'.");
                return isOk;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return false;
            }
        }

        /// <summary>
        /// Adds the terminal id and name to the update reason and forwards everything to
        /// CreateAccountMovementsTerminal.
        /// </summary>
        public Boolean CreateAccountMovements(CreateAccountMovementsRequestDto request, Int32? bucketsUpdateReason,
            Int32 terminalId, String terminalName, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(CreateAccountMovements)}(). Null parameter 'request'");
                }

                #endregion

                var bucketsUpdateReasonDesc = bucketsUpdateReason == null ? "null" : bucketsUpdateReason.ToString();

                _logger.Trace($"Enter BucketsBusinessLogic.CreateAccountMovements(request: {request.ToString()}\r\n           , bucketsUpdateReason: {bucketsUpdateReasonDesc}\r\n           , terminalId: {terminalId}\r\n           , terminalName: {terminalName})");
                
                var result = request.CreateAccountMovementsTerminal(request, bucketsUpdateReason, terminalId, terminalName, transaction);
                _logger.Trace("Leave BucketsBusinessLogic.CreateAccountMovements(). Return: '" + result.ToString() + "'.");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return false;
            }
        }

        /// <summary>
        /// Same pattern for cashier movements: it forwards to the request's CreateCashierMovements
        /// member with the optional session and turns exceptions into false.
        /// </summary>
        public Boolean CreateCashierMovements(CreateCashierMovementsRequestDto request, CashierSessionInfoDto cashierSession,
            IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(CreateCashierMovements)}(). Null parameter 'request'");
                }

                #endregion

                var cashierSessionDesc = (cashierSession == null) ? "null" : cashierSession.ToString();

                _logger.Trace("Enter BucketsBusinessLogic.CreateCashierMovements(request: " + request.ToString() + " \r\n           , cashierSession: " + cashierSessionDesc + ")");
                
                var result = request.CreateCashierMovements(request, cashierSession, transaction);
                _logger.Trace("Leave BucketsBusinessLogic.CreateCashierMovements(). Return: '" + result.ToString() + "'.");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return false;
            }
        }

        /// <summary>
        /// Puts one won-bucket entry into data.Dict, replacing any entry with the same bucket id,
        /// then maps the holder to a response DTO. The write goes through a base-typed reference to
        /// data, so the caller's dictionary is changed too. A null request, data or dictionary
        /// throws, and the exception is logged and rethrown.
        /// </summary>
        public WonBucketDictResponseDto AddWonBucketToDict(WonBucketDictRequestDto data, WonBucketDto request, BucketId bucketId)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(AddWonBucketToDict)}(). Null parameter 'request'");
                }

                if (data == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(AddWonBucketToDict)}(). Null parameter 'data'");
                }

                if (data.Dict == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(AddWonBucketToDict)}(). Null parameter 'request.Dict'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.AddWonBucketToDict(request: " + request.ToString() + "\r\n" +
                    "          , data: " + data.Dict.ToJson() + ", bucketId: " + bucketId.ToString() + ")");

                WonBucketDictBaseDto requestBaseDto = data;
                // Remove current movement
                if (requestBaseDto.Dict.ContainsKey(bucketId))
                {
                    // Remove followed by Add makes this replace-or-add; Add on its own would throw
                    // for an existing key.
                    requestBaseDto.Dict.Remove(bucketId);
                }

                requestBaseDto.Dict.Add(bucketId, request);

                var responseDto = _bucketsMapper.Map(requestBaseDto);

                _logger.Trace("Leave BucketsBusinessLogic.AddWonBucketToDict(). Return: '" + responseDto.Dict.ToJson() + "'");
                return responseDto;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Computes won amounts for all of the session's buckets and returns the one for bucketId.
        /// It fetches the terminal's theoretical payout, runs the payout-based overload, and copies
        /// that bucket's won value and awarded flag into the result. A bucket missing from the
        /// result, or a null dictionary, gives a KO with the text bucketId not found.
        /// </summary>
        public ResponseDto<ComputeWonBucketsResponseDto> ComputeWonBuckets(ComputeWonBucketsRequestDto request, BucketId bucketId,
            IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(ComputeWonBuckets)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.ComputeWonBuckets(request: " + request.ToString() + ")");



                // The payout is read once here and passed down, so the three-argument overload
                // does not read it again.
                var responseTheoreticalPayout = GetTheoreticalPayout(request.TerminalInfo.TerminalId, transaction);

                if (!responseTheoreticalPayout.Success)
                {
                    return _responseManager.ResultKO<ComputeWonBucketsResponseDto>(string.Format("Calling GetTheoreticalPayout. PlaySessionId={0}, TerminalId={1}, AccountId={2} ",
                    request.PlaySessionId, request.TerminalInfo.TerminalId, request.AccountId));
                }

                var responseWonBuckets = ComputeWonBuckets(request, responseTheoreticalPayout.DataOut, transaction);

                if (!responseWonBuckets.Success)
                {
                    return _responseManager.ResultKO<ComputeWonBucketsResponseDto>(
                         String.Format("{0} ComputeWonBuckets. {1}.", EXCEPTION_WCP_BUCKETS_UPDATE_TASK, WGDB.Now));
                }

                ResponseDto<ComputeWonBucketsResponseDto> result;

                // Dict can be null when ElpMode is not NoElp, because that path returns a new
                // response DTO without setting Dict.
                if (responseWonBuckets.DataOut.Dict != null && responseWonBuckets.DataOut.Dict.ContainsKey(bucketId))
                {

                    // Only the won value and the awarded flag are taken from the entry; its
                    // account, session and terminal fields are dropped.
                    result = _responseManager.ResultOK(new ComputeWonBucketsResponseDto
                    {
                        BucketHaveToBeAwarded = responseWonBuckets.DataOut.Dict[bucketId].ValueHaveToBeAwarded,
                        WonBucket = responseWonBuckets.DataOut.Dict[bucketId].WonValue
                    });
                }
                else
                {
                    result = _responseManager.ResultKO<ComputeWonBucketsResponseDto>("bucketId not found");
                }

                _logger.Trace($"Leave BucketsBusinessLogic.ComputeWonBuckets(). Return: '{result}'");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<ComputeWonBucketsResponseDto>(exception.Message);
            }
        }

        /// <summary>
        /// Same steps as the bucketId overload but returns the whole dictionary; a payout failure's
        /// text names the play session, terminal and account ids.
        /// </summary>
        public ResponseDto<WonBucketDictResponseDto> ComputeWonBuckets(ComputeWonBucketsRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(ComputeWonBuckets)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.ComputeWonBuckets(request: " + request.ToString() + ")");

                var responseTheoreticalPayout = GetTheoreticalPayout(request.TerminalInfo.TerminalId, transaction);

                if (!responseTheoreticalPayout.Success)
                {
                    return _responseManager.ResultKO<WonBucketDictResponseDto>(string.Format("Calling GetTheoreticalPayout. PlaySessionId={0}, TerminalId={1}, AccountId={2} ",
                    request.PlaySessionId, request.TerminalInfo.TerminalId, request.AccountId));
                }

                var responseWonBuckets = ComputeWonBuckets(request, responseTheoreticalPayout.DataOut, transaction);

                _logger.Trace($"Leave BucketsBusinessLogic.ComputeWonBuckets(). Return: '{responseWonBuckets.DataOut.Dict.ToJson()}'");
                return responseWonBuckets;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<WonBucketDictResponseDto>(exception.Message);
            }
        }

        /// <summary>
        /// Only NoElp mode computes anything; every other mode gets an OK response with an empty
        /// DTO. Otherwise the account's bucket rows are read and the request is mapped and given
        /// those rows and the payout. CalculateAccountBuckets then computes one entry per bucket
        /// row. A failed bucket read returns KO with the session, terminal and account ids.
        /// </summary>
        public ResponseDto<WonBucketDictResponseDto> ComputeWonBuckets(ComputeWonBucketsRequestDto request, decimal theoreticalPayout,
            IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(ComputeWonBuckets)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.ComputeWonBuckets(request: " + request.ToString() + ")");

                if (request.ElpMode != ElpModes.NoElp)
                {
                    var emptyResult = _responseManager.ResultOK(new WonBucketDictResponseDto());

                    _logger.Trace($"Leave BucketsBusinessLogic.ComputeWonBuckets(). Return: '{emptyResult.DataOut.ToJson()}'");
                    return emptyResult;
                }

                var responseBuckets = GetBucketsDataTableByAccount(request.AccountId, transaction);

                if (!responseBuckets.Success)
                {
                    var resultKo = _responseManager.ResultKO<WonBucketDictResponseDto>(
                        String.Format("Calling GetBucketsDataTableByAccount. PlaySessionId={0}, TerminalId={1}, AccountId={2} ",
                        request.PlaySessionId, request.TerminalInfo.TerminalId, request.AccountId));

                    _logger.Trace($"Leave BucketsBusinessLogic.ComputeWonBuckets(). Return: '{resultKo}'");
                    return resultKo;
                }

                // The session rows and the payout come from separate lookups and are set on the
                // mapped request before the calculation.
                var wonBucketDictRequest = _bucketsMapper.Map(request);
                wonBucketDictRequest.SessionBuckets = responseBuckets.DataOut;
                wonBucketDictRequest.TheoricPayout = theoreticalPayout;

                var wonBucketDictResponse = CalculateAccountBuckets(wonBucketDictRequest, transaction);

                _logger.Trace($"Leave BucketsBusinessLogic.ComputeWonBuckets(). Return: '{wonBucketDictResponse.Dict.ToJson()}'");
                return _responseManager.ResultOK(wonBucketDictResponse);
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<WonBucketDictResponseDto>(exception.Message);
            }
        }

        /// <summary>
        /// Builds the won-value dictionary from the session's bucket rows. The account level is
        /// read once before the loop and used for every bucket's multiplier lookup. For each row,
        /// the A and B factors and the K flag, as 1 or 0, go into CalculateAmount together with
        /// coin-in, the terminal multiplier and the payout. A null or empty row list gives an empty
        /// dictionary, and duplicate bucket ids keep the last row's value.
        /// </summary>
        private WonBucketDictResponseDto CalculateAccountBuckets(CalculateAccountBucketsRequestDto request, IDbTransaction transaction)
        {
            decimal wonValue = 0;
            decimal paramA = 0;
            decimal paramB = 0;
            int paramK = 0;

            var resultWonBucketDictDto = new WonBucketDictResponseDto
            {
                Dict = new Dictionary<BucketId, WonBucketDto>()
            };

            if (request.SessionBuckets != null && request.SessionBuckets.Count > 0)
            {
                decimal multiplier;
                var accountLevel = GetAccountLevel(request.AccountId, transaction);
                foreach (var buckets in request.SessionBuckets)
                {
                    paramA = buckets.AFactor;
                    paramB = buckets.BFactor;
                    // The K flag as 1 makes the payout term 1 - payout; as 0 it makes the term 1,
                    // so the payout has no effect.
                    paramK = buckets.KFactor ? 1 : 0;

                    var bucketId = (BucketId)buckets.BucketId;

                    var requestMultiplier = new GetBucketMultiplierRequestDto
                    {
                        TerminalId = request.TerminalId,
                        BucketId = bucketId,
                        LevelId = accountLevel
                    };

                    // GetBucketMultiplier returns 1 when its lookup throws, so a failed lookup
                    // still yields an amount, unscaled, instead of stopping the loop.
                    multiplier = GetBucketMultiplier(requestMultiplier, transaction);

                    var requestWonBuckets = new CalculateAmountRequestDto
                    {
                        AccountLevel = accountLevel,
                        BucketId = bucketId,
                        CoinIn = request.CoinInNationalCurrency,
                        Multiplier = multiplier,
                        ParamA = paramA,
                        ParamB = paramB,
                        ParamK = paramK,
                        PlaySessionId = request.PlaySessionId,
                        TerminalId = request.TerminalId,
                        TerminalPvPointsMultiplier = request.TerminalPvPointsMultiplier,
                        TheoreticalPayout = request.TheoricPayout,
                    };

                    wonValue = CalculateAmount(requestWonBuckets);

                    //Replace or add
                    if (resultWonBucketDictDto.Dict.ContainsKey(bucketId))
                    {
                        resultWonBucketDictDto.Dict.Remove(bucketId);
                    }

                    // Every entry is marked to be awarded and carries terminal id 0, not the
                    // request's terminal.
                    resultWonBucketDictDto.Dict.Add(bucketId, new WonBucketDto
                    {
                        AccountId = request.AccountId,
                        PlaySessionId = request.PlaySessionId,
                        WonValue = wonValue,
                        TerminalId = 0,
                        ValueHaveToBeAwarded = true
                    });
                }
            }

            return resultWonBucketDictDto;
        }

        /// <summary>
        /// Computes won = CoinIn * A / B * terminal multiplier * (1 - K * payout) * bucket
        /// multiplier, rounded to two decimals. Example: coin-in 100, A 1, B 10, terminal
        /// multiplier 1, K 1, payout 0.9 and multiplier 2 give 100 * 1 / 10 = 10, times 0.1 = 1,
        /// times 2 = 2.00. A B of 0 gives 0 without dividing.
        /// </summary>
        private decimal CalculateAmount(CalculateAmountRequestDto request)
        {
            decimal wonValue = 0;
            if (request.ParamB != 0)
            {
                wonValue = request.CoinIn * request.ParamA / request.ParamB *
                           request.TerminalPvPointsMultiplier *
                           (1 - request.ParamK * request.TheoreticalPayout) *
                           request.Multiplier;

                // Math.Round on a decimal with no mode uses banker's rounding, so 2.345 becomes
                // 2.34 and 2.355 becomes 2.36.
                wonValue = Math.Round(wonValue, 2);

                // A negative result, such as one from a payout above 1 with K set, is clamped to 0
                // only when coin-in is positive; with coin-in of 0 or less the value passes
                // through as computed.
                if (wonValue < 0 && request.CoinIn > 0)
                {
                    wonValue = 0;
                }
            }

            return wonValue;
        }

        /// <summary>
        /// Writes one operation, one account movement and one cashier movement per item, all
        /// through members carried on the request. Discretional and generated ranking level items
        /// are skipped, and a null or empty item list succeeds without writing. The first failure
        /// returns false, leaving earlier items' writes in the caller's transaction. Exceptions are
        /// logged and also return false.
        /// </summary>
        public Boolean CreateMovements(CreateMovementsRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(CreateMovements)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace($"Enter BucketsBusinessLogic.CreateMovements(request: {request})");

                if (request.Items == null || request.Items.Count == 0)
                {
                    _logger.Trace($"Leave BucketsBusinessLogic.CreateMovements(). Return: '{true}'");
                    return true;
                }

                foreach (var item in request.Items)
                {
                    if (item.BucketId != BucketId.RankingLevelPointsDiscretional &&
                        item.BucketId != BucketId.RankingLevelPointsGenerated)
                    {
                        // Each item gets its own operation, with account id 0 and the item's won
                        // value as amount; the id returned in DataOut ties both movements to that
                        // operation.
                        var responseOperation = request.InsertOperation(new CreateMovementInsertOperationRequestDto
                        {
                            OperationCode = request.OperationCode,
                            AccountId = 0,
                            CashierSessionId = request.CashierSessionInfo == null ? 0 : request.CashierSessionInfo.CashierSessionId,
                            MbAccountId = 0,
                            PromotionId = 0,
                            Amount = item.WonValue,
                            NonRedeemable = 0,
                            OperationData = 0,
                            AccountOperationReasonId = 0,
                            AccountOperationComment = string.Empty,
                        }, transaction);

                        if (!responseOperation.Success)
                        {
                            _logger.Trace($"Leave BucketsBusinessLogic.CreateMovements(). Return: '{false}'");
                            return false;
                        }

                        // The movement type is the request's base account movement type plus the
                        // bucket id. The final balance is initial plus won minus subtracted, for
                        // example 500 + 0 - 120 = 380. A missing play session id becomes 0, and a
                        // null terminal name becomes an empty string.
                        if (!request.CreateMovementAccount(new CreateMovementAccountDto
                        {
                            OperationId = responseOperation.DataOut,
                            AccountId = item.AccountId,
                            Type = (MovementType)((int)request.AccountMovementType + (int)item.BucketId),
                            InitialBalance = item.InitialBalance,
                            SubAmount = item.SubAmount,
                            AddAmount = item.WonValue,
                            FinalBalance = item.InitialBalance + item.WonValue - item.SubAmount,
                            Details = "",
                            TerminalId = item.PpsTerminalId,
                            TerminalName = item.TerminalName == null ? "" : item.TerminalName,
                            Reasons = "",
                            PlaySessionId = item.PpsSessionId == null ? 0 : (long)item.PpsSessionId,
                            BucketsUpdateReason = null,
                            DataBefore = null,
                            DataAfter = null,
                            MovementTypeId = null,
                            CashierSessionInfo = request.CashierSessionInfo
                        }, transaction))
                        {
                            _logger.Trace($"Leave BucketsBusinessLogic.CreateMovements(). Return: '{false}'");
                            return false;
                        }

                        // The cashier amount adds the won and subtracted values, so for a pure
                        // payment or a pure credit it equals the amount moved: won 0 and sub 120
                        // give 120.
                        if (!request.CreateMovementCashier(new CreateMovementCashierDto()
                        {
                            OperationId = responseOperation.DataOut,
                            MovementType = (CASHIER_MOVEMENT)((int)request.CashierMovementType + (int)item.BucketId),
                            Amount = item.WonValue + item.SubAmount,
                            AccountId = item.AccountId,
                            CardTrackData = string.Empty,
                            CashierSessionInfo = request.CashierSessionInfo,
                        }, transaction))
                        {
                            _logger.Trace($"Leave BucketsBusinessLogic.CreateMovements(). Return: '{false}'");
                            return false;
                        }
                    }
                }

                _logger.Trace($"Leave BucketsBusinessLogic.CreateMovements(). Return: '{true}'");
                return true;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return false;
            }
        }

        /// <summary>
        /// Variant for callers that already hold an operation: every item's movements use the given
        /// operationId, and no operation is inserted. Skipping, balance arithmetic and failure
        /// handling match the other overload. The payment and cancellation flows below use it.
        /// </summary>
        public Boolean CreateMovements(CreateMovementsRequestDto request, Int64 operationId, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(CreateMovements)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace($"Enter BucketsBusinessLogic.CreateMovements(request: {request.ToString()})");

                if (request.Items == null || request.Items.Count == 0)
                {
                    _logger.Trace($"Leave BucketsBusinessLogic.CreateMovements(). Return: '{true}'");
                    return true;
                }

                foreach (var item in request.Items)
                {
                    if (item.BucketId == BucketId.RankingLevelPointsDiscretional || item.BucketId == BucketId.RankingLevelPointsGenerated)
                    {
                        continue;
                    }
                    if (!request.CreateMovementAccount(new CreateMovementAccountDto
                        {
                            OperationId = operationId,
                            AccountId = item.AccountId,
                            Type = (MovementType)((int)request.AccountMovementType + (int)item.BucketId),
                            InitialBalance = item.InitialBalance,
                            SubAmount = item.SubAmount,
                            AddAmount = item.WonValue,
                            FinalBalance = item.InitialBalance + item.WonValue - item.SubAmount,
                            Details = "",
                            TerminalId = item.PpsTerminalId,
                            TerminalName = item.TerminalName == null ? "" : item.TerminalName,
                            Reasons = "",
                            PlaySessionId = item.PpsSessionId == null ? 0 : (long) item.PpsSessionId,
                            BucketsUpdateReason = null,
                            DataBefore = null,
                            DataAfter = null,
                            MovementTypeId = null,
                            CashierSessionInfo = request.CashierSessionInfo
                        }, transaction))
                    {
                        _logger.Trace($"Leave BucketsBusinessLogic.CreateMovements(). Return: '{false}'");
                        return false;
                    }

                    if (!request.CreateMovementCashier(new CreateMovementCashierDto
                        {
                            OperationId = operationId,
                            MovementType = ((CASHIER_MOVEMENT)((int)request.CashierMovementType + (int)item.BucketId)),
                            Amount = item.WonValue + item.SubAmount,
                            AccountId = item.AccountId,
                            CardTrackData = string.Empty,
                            CashierSessionInfo = request.CashierSessionInfo,
                        }, transaction))
                    {
                        _logger.Trace($"Leave BucketsBusinessLogic.CreateMovements(). Return: '{false}'");
                        return false;
                    }
                }

                _logger.Trace($"Leave BucketsBusinessLogic.CreateMovements(). Return: '{true}'");
                return true;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return false;
            }
        }


        /// <summary>
        /// Maps the request, has the DAO apply the operation to the customer bucket, and maps the
        /// result back; callers in this class read its OldValue and Status. Exceptions, including
        /// the one for a null request, give Status false with the message in LogMessage instead of
        /// propagating.
        /// </summary>
        public BucketsUpdateResponseDto UpdateCustomerBucket(UpdateCustomerBucketRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(UpdateCustomerBucket)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsUpdateBusinessLogic.UpdateCustomerBucket(request : " + request.ToString() + ")");

                var response = _bucketsDao.UpdateCustomerBucket(_bucketsMapper.Map(request), transaction);
                var responseDto =  _bucketsMapper.Map(response); 
              
                _logger.Trace("Leave BucketsUpdateBusinessLogic.UpdateCustomerBucket(). Return: '" + responseDto.ToString() + "'.");
                return responseDto;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return new BucketsUpdateResponseDto { Status = false, LogMessage = exception.Message };
            }
        }

        /// <summary>
        /// Wraps UpdateCustomerBucket and redirects additions to ranking level points into the
        /// discretional bucket. The redirect changes BucketId on the caller's request object, so
        /// the caller sees the new id afterwards. Every other bucket and operation passes through
        /// unchanged, and failures come back as Status false.
        /// </summary>
        public BucketsUpdateResponseDto UpdateCustomerBucketLoyalty(UpdateCustomerBucketRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(UpdateCustomerBucket)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsUpdateBusinessLogic.UpdateCustomerBucket(request : " + request.ToString() + ")");

                _logger.Trace($"[LoyaltyPeriod] PeriodicJobThread > Buckets.UpdateCustomerBucket \r\n          (AccountId = {request.AccountId}, BucketId={request.BucketId}, InitialValue={(request.InitialValue.HasValue ? request.InitialValue.ToString() : "null")}, Value={request.Value}, Operation={request.Operation}, \r\n          UpdateCustomerBucket_Amount={(request.UpdateCustomerBucketAmount ? "True" : "False")}, UpdateCustomerBucketByGamingDay={(request.UpdateCustomerBucketByGamingDay ? "True" : "False")}");

                // Only the Add operation is redirected; any other operation on ranking level
                // points stays on that bucket.
                if (request.BucketId == BucketId.RankingLevelPoints &&
                    request.Operation == BucketOperation.Add)
                {
                    request.BucketId = BucketId.RankingLevelPointsDiscretional;
                }

                var response = UpdateCustomerBucket(request, transaction);

                _logger.Trace("Leave BucketsUpdateBusinessLogic.UpdateCustomerBucket(). Return: '" + response.ToString() + "'.");
                return response;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return new BucketsUpdateResponseDto { Status = false, LogMessage = exception.Message };
            }
        }

        /// <summary>
        /// Reads the terminal's theoretical payout. The OK response is built directly instead of
        /// through the response manager, and failures give a KO response.
        /// </summary>
        public ResponseDto<decimal> GetTheoreticalPayout(Int32 terminalId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace($"Enter BucketsBusinessLogic.GetTheoreticalPayout(terminalId: {terminalId})");

                var dataOut = _bucketsDao.GetTheoreticalPayout(terminalId, transaction);

                var result = new ResponseDto<decimal> { Success = true, DataOut = dataOut };

                _logger.Trace($"Leave BucketsBusinessLogic.GetTheoreticalPayout(). Return: '{result}'.");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<decimal>(exception.Message);
            }
        }

        /// <summary>
        /// Returns the bucket multiplier for a terminal, bucket and level, or 1 after logging any
        /// exception, including the one for a null request, so callers always get a number to
        /// multiply by.
        /// </summary>
        public Decimal GetBucketMultiplier(GetBucketMultiplierRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(GetBucketMultiplier)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.GetBucketMultiplier(request: " + request.ToString() + ")");

                var response = _bucketsDao.GetBucketMultiplier(_bucketsMapper.Map(request), transaction);

                _logger.Trace("Leave BucketsBusinessLogic.GetBucketMultiplier(). Return: '" + response.ToString() + "'.");
                return response;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return 1;
            }
        }

        /// <summary>
        /// Returns the account's balances keyed by bucket id straight from the DAO; exceptions are
        /// logged and rethrown.
        /// </summary>
        public Dictionary<BucketId, Decimal> GetBucketListFromAccount(Int64 accountId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.GetBucketListFromAccount(accountId: " + accountId.ToString() + ")");

                var result = _bucketsDao.GetBucketListFromAccount(accountId, transaction);

                _logger.Trace("Leave BucketsBusinessLogic.GetBucketListFromAccount(). Return: '" + result.ToJson() + "'.");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Reads the account's bucket rows together with the A, B and K factors that
        /// CalculateAccountBuckets uses, maps them, and wraps them in an OK response; failures
        /// return KO.
        /// </summary>
        public ResponseDto<IList<BucketsByAccountDto>> GetBucketsDataTableByAccount(Int64 accountId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.GetBucketsDataTableByAccount(accountId: " + accountId.ToString() + ")");

                var result = _bucketsDao.GetBucketsDataTableByAccount(accountId, transaction);

                var resultMap = _bucketsMapper.Map(result);

                _logger.Trace("Leave BucketsBusinessLogic.GetBucketsDataTableByAccount(). Return: '" + resultMap.ToJson() + "'.");
                return _responseManager.ResultOK(resultMap);
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<IList<BucketsByAccountDto>>(exception.Message);
            }
        }

        /// <summary>
        /// Reads the account's level as an integer, which is used as LevelId in multiplier lookups.
        /// Exceptions are logged and rethrown; inside ComputeWonBuckets they end in its KO handler.
        /// </summary>
        public Int32 GetAccountLevel(Int64 accountId, IDbTransaction transaction)
        {
            try
            {
                _logger.Trace("Enter BucketsBusinessLogic.GetAccountLevel(accountId: " + accountId.ToString() + ")");

                var result = _bucketsDao.GetAccountLevel(accountId, transaction);

                _logger.Trace("Leave BucketsBusinessLogic.GetAccountLevel(). Return: '" + result.ToString() + "'.");
                return result;
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Maps the batch request, runs it through the DAO, and maps the DAO's response into an OK
        /// result. The exit trace always says true, and exceptions become a KO response.
        /// </summary>
        public ResponseDto<BatchUpdateBucketsResponseDto> BatchUpdateBuckets(BatchUpdateBucketsRequestDto request, IDbTransaction transaction)
        {
            try
            {
                #region Check request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(BatchUpdateBuckets)}(). Null parameter 'request'");
                }

                #endregion

                _logger.Trace("Enter BucketsBusinessLogic.BatchUpdateBuckets(request: " + request.ToString() + ")");

                var response = _bucketsDao.BatchUpdateBuckets(_bucketsMapper.Map(request), transaction);

                var result = _bucketsMapper.Map(response);

                _logger.Trace("Leave BucketsBusinessLogic.BatchUpdateBuckets(). Return: 'true'.");
                return _responseManager.ResultOK(result);
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                return _responseManager.ResultKO<BatchUpdateBucketsResponseDto>(exception.Message);
            }
        }

        /// <summary>
        /// Pays with points in four steps: deduct the points bucket, insert the operation, print
        /// the voucher, write the movements. Errors go into ErrorMessages; a failed deduction or
        /// operation stops the later steps, and only exceptions are rethrown.
        /// </summary>
        public PaymentOperationResponseDto CreatePaymentWithPoints(CreatePaymentWithPointsRequestDto request, IDbTransaction transaction)
        {
            _logger.Trace($"Enter BucketsPaymentBusinessLogic.{nameof(CreatePaymentWithPoints)}(request : {request})");

            PaymentOperationResponseDto responseDto = new PaymentOperationResponseDto();

            try
            {
                #region Check Request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(CreatePaymentWithPoints)}(). Null parameter 'request'");
                }

                #endregion

                // Insufficient points are reported as an error without any write. The check uses
                // the card's current points from the request, not a fresh balance read; for
                // example, 100 points and an amount of 120 stop here.
                if (request.CardData.CurrentPoints < request.Amount)
                {
                    responseDto.ErrorMessages.Add(ErrorMessageCode.InsufficientFunds, "Insufficient funds");
                }
                else
                {
                    // First Update
                    var response = _bucketsDao.UpdateCustomerBucket(new UpdateCustomerBucketRequest
                    {
                        AccountId = request.AccountId,
                        BucketId = BucketId.Points,
                        Value = request.Amount,
                        Operation = BucketOperation.SubCredit,

                        UpdateCustomerBucketAmount = true,
                        UpdateCustomerBucketByGamingDay = false,
                    }, transaction);

                    // A failed points deduction is recorded as an error and, as in the cancellation,
                    // stops the payment before the operation, voucher and movements.
                    if (!response.Status)
                    {
                        responseDto.ErrorMessages.Add(ErrorMessageCode.ErrorAmountUpdate, $"Error on amount update");
                        _logger.Trace($"Leave BucketsPaymentBusinessLogic.{nameof(CreatePaymentWithPoints)}(). Return: '{responseDto}'.");
                        return responseDto;
                    }

                    // Second Operation
                    var operationId = request.InsertOperation(new InsertOperationRequestDto()
                    {
                        AccountId = request.AccountId,
                        Amount = request.Amount * -1,
                        CashierSessionId = request.CashierSessionInfo == null ? 0 : request.CashierSessionInfo.CashierSessionId,
                        OperationCode = OperationCode.BUCKETS_PAYMENT
                    }, transaction);

                    // Any positive id counts as success. Otherwise an operation error is recorded
                    // and the voucher and movements are skipped, while the points stay deducted
                    // within the caller's transaction.
                    if (operationId > 0)
                    {
                        // Third Ticket.
                        if (!request.CreatePaymentVoucher(new CreatePaymentVoucherRequestDto()
                        {
                            AccountId = request.AccountId,
                            Amount = (Points)request.Amount,
                            ProductName = request.ProductName,
                            TrackData = request.TrackData,
                            OperationId = operationId,
                        }, transaction))
                        {
                            // A voucher failure is only recorded; the movements below are still
                            // written.
                            responseDto.ErrorMessages.Add(ErrorMessageCode.ErrorOnVoucher, $"Error on voucher create");
                        }

                        //Fourth - add possible movements
                        request.CreateMovementsRequest.Items.Add(new CreateMovementsItemDto()
                        {
                            BucketId = BucketId.Points,
                            AccountId = request.AccountId,
                            InitialBalance = request.CardData.CurrentPoints,
                            SubAmount = request.Amount,
                        });
                        // The appended item has no won value, so its final balance is current
                        // points minus amount, for example 500 - 120 = 380, and the cashier amount
                        // is 120. The item goes into the caller's CreateMovementsRequest, whose
                        // Items list must already exist, and a second call with the same request
                        // object also writes the earlier items.
                        request.CreateMovementsRequest.AccountMovementType = MovementType.PaymentTicketCash;
                        request.CreateMovementsRequest.OperationCode = OperationCode.BUCKETS_PAYMENT;
                        request.CreateMovementsRequest.CashierSessionInfo = request.CashierSessionInfo;
                        request.CreateMovementsRequest.CashierMovementType = CASHIER_MOVEMENT.BUCKETS_PAYMENT;
                        // Uses the overload that reuses operationId, so no second operation is
                        // inserted for the movements.
                        if (!this.CreateMovements(request.CreateMovementsRequest, operationId, transaction))
                        {
                            responseDto.ErrorMessages.Add(ErrorMessageCode.ErrorOnAccountMovement, $"Error on create movemnets");
                        }
                    }
                    else
                    {
                        responseDto.ErrorMessages.Add(ErrorMessageCode.ErrorOnOperationCreate, $"Error on operation create");
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are traced rather than logged through Exception, then rethrown, and
                // any errors collected so far are lost along with the response.
                _logger.Trace($"Leave BucketsPaymentBusinessLogic.{nameof(CreatePaymentWithPoints)}(). Return: '" + exception.Message + "'.");
                throw;
            }

            _logger.Trace($"Leave BucketsPaymentBusinessLogic.{nameof(CreatePaymentWithPoints)}(). Return: '{responseDto}'.");
            return responseDto;
        }

        /// <summary>
        /// Reverses a points payment. It credits the amount back to the points bucket, inserts a
        /// cancellation operation with a positive amount, prints a cancellation voucher and writes
        /// the movements. Unlike the payment, there is no balance check. Errors go into
        /// ErrorMessages, a failed credit or operation stops the later steps, and only exceptions
        /// are rethrown.
        /// </summary>
        public PaymentOperationResponseDto CancelPaymentWithPoints(CancelPaymentWithPointsRequestDto request, IDbTransaction transaction)
        {
            _logger.Trace($"Enter BucketsPaymentBusinessLogic.{nameof(CancelPaymentWithPoints)}(request : {request})");

            PaymentOperationResponseDto responseDto = new PaymentOperationResponseDto();

            try
            {
                #region Check Request

                if (request == null)
                {
                    throw new Exception($"{nameof(BucketsBusinessLogic)}.{nameof(CancelPaymentWithPoints)}(). Null parameter 'request'");
                }

                #endregion

                // First Update
                var response = _bucketsDao.UpdateCustomerBucket(new UpdateCustomerBucketRequest
                {
                    AccountId = request.AccountId,
                    BucketId = BucketId.Points,
                    Value = request.Amount,
                    Operation = BucketOperation.AddCredit,

                    UpdateCustomerBucketAmount = true,
                    UpdateCustomerBucketByGamingDay = false,
                }, transaction);

                // As in payment, a failed credit back stops the cancellation before the
                // operation, voucher and movements.
                if (response.Status)
                {
                    // Second Operation
                    var operationId = request.InsertOperation(new InsertOperationRequestDto()
                    {
                        AccountId = request.AccountId,
                        Amount = request.Amount,
                        CashierSessionId = request.CashierSessionInfo == null ? 0 : request.CashierSessionInfo.CashierSessionId,
                        OperationCode = OperationCode.BUCKETS_PAYMENT_CANCELLATION
                    }, transaction);

                    // As in the payment, any positive id counts as success; otherwise the voucher
                    // and movements are skipped while the points stay credited within the
                    // transaction.
                    if (operationId > 0)
                    {
                        // Third Ticket.
                        if (!request.CreatePaymentCancellationVoucher(new CreatePaymentCancellationVoucherRequestDto()
                        {
                            AccountId = request.AccountId,
                            Amount = (Points)request.Amount,
                            ProductName = request.ProductName,

                            OperationId = operationId,
                        }, transaction))
                        {
                            responseDto.ErrorMessages.Add(ErrorMessageCode.ErrorOnVoucher, $"Error on voucher create");
                        }

                        //Fourth - add possible movements
                        request.CreateMovementsRequest.Items.Add(new CreateMovementsItemDto()
                        {
                            BucketId = BucketId.Points,
                            AccountId = request.AccountId,
                            InitialBalance = request.CardData.CurrentPoints,
                            WonValue = request.Amount,
                        });
                        // The item carries the amount as a won value, so the final balance is
                        // current points plus amount, for example 380 + 120 = 500, and the cashier
                        // amount is 120.
                        request.CreateMovementsRequest.AccountMovementType = MovementType.PaymentTicketCancellation;
                        request.CreateMovementsRequest.OperationCode = OperationCode.BUCKETS_PAYMENT_CANCELLATION;
                        request.CreateMovementsRequest.CashierSessionInfo = request.CashierSessionInfo;
                        request.CreateMovementsRequest.CashierMovementType = CASHIER_MOVEMENT.BUCKETS_PAYMENT_CANCELLATION;
                        if (!this.CreateMovements(request.CreateMovementsRequest, operationId, transaction))
                        {
                            responseDto.ErrorMessages.Add(ErrorMessageCode.ErrorOnAccountMovement, $"Error on account movemnet create");
                        }
                    }
                    else
                    {
                        responseDto.ErrorMessages.Add(ErrorMessageCode.ErrorOnOperationCreate, $"Error on operation create");
                    }
                }
                else
                {
                    // The credit back failed, so nothing else has been written for this
                    // cancellation.
                    responseDto.ErrorMessages.Add(ErrorMessageCode.ErrorAmountUpdate, $"Error on amount update");
                }
            }
            catch (Exception exception)
            {
                // Traced and rethrown as in the payment path, so errors collected so far are not
                // returned.
                _logger.Trace($"Leave BucketsPaymentBusinessLogic.{nameof(CancelPaymentWithPoints)}(). Return: '" + exception.Message + "'.");
                throw;
            }

            _logger.Trace($"Leave BucketsPaymentBusinessLogic.{nameof(CancelPaymentWithPoints)}(). Return: '{responseDto}'.");
            return responseDto;
        }
        #endregion

    }
}
