/*
 * Converts bucket data between the business layer's transfer objects and the data-access model's
 * request and response types, with one overloaded Map for each pair of types. Collection overloads
 * walk their input, turning a null list into an empty list, and many of them call the matching
 * single-item overload; single-item overloads turn null into null. Enum values such as BucketId
 * and BucketType become plain integers toward the data model and are cast back on the way in.
 * Batch bucket updates travel as a DataTable whose columns are declared by CreateTableStructure
 * and are written and read by name in the two batch Map methods.
 */
using System.Collections.Generic;
using System.Data;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Mappers.Interfaces;
using Bralavia.Buckets.Application.DataAccessLayer.Model;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Mappers
{
    public class BucketsMapper : IBucketsMapper
    {
        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IBucketsMapper
        /// reference; on a BucketsMapper-typed variable the same call binds to the list-returning
        /// overload below. Null input gives null, otherwise a response carrying the same Dict.
        /// </summary>
        WonBucketDictResponseDto IBucketsMapper.Map(WonBucketDictBaseDto items)
        {
            return items == null ? null : new WonBucketDictResponseDto() { Dict = items.Dict };
        }

        public IList<BucketItemDto> Map(WonBucketDictRequestDto items)
        {
            // The cast selects the base-type overload; without it the call would bind to this same
            // method and recurse endlessly.
            return Map((WonBucketDictBaseDto)items);
        }

        public IList<BucketItemDto> Map(WonBucketDictResponseDto items)
        {
            // Same cast as above, for the same reason.
            return Map((WonBucketDictBaseDto)items);
        }

        /// <summary>
        /// Each dictionary entry becomes one item: the key supplies BucketId, and PlaySessionId and
        /// TerminalId are renamed to their Pps counterparts. InitialBalance is not set here and
        /// keeps its default. Null input yields an empty list.
        /// </summary>
        public IList<BucketItemDto> Map(WonBucketDictBaseDto items)
        {
            var result = new List<BucketItemDto>();

            if (items != null)
            {
                foreach (KeyValuePair<BucketId, WonBucketDto> item in items.Dict)
                {
                    result.Add(
                        new BucketItemDto()
                        {
                            AccountId = item.Value.AccountId,
                            BucketId = item.Key,
                            PpsSessionId = item.Value.PlaySessionId,
                            PpsTerminalId = item.Value.TerminalId,
                            TerminalName = item.Value.TerminalName,
                            WonValue = item.Value.WonValue,
                        }
                    );
                }
            }
            return result;
        }

        /// <summary>
        /// Copies each item field by field, including InitialBalance, keeping the input order; a
        /// null list gives an empty list.
        /// </summary>
        public IList<CreateMovementsItemDto> Map(IList<BucketItemDto> items)
        {
            var result = new List<CreateMovementsItemDto>();
            if (items != null)
            {
                foreach (var item in items)
                {
                    result.Add(
                        new CreateMovementsItemDto
                        {
                            AccountId = item.AccountId,
                            BucketId = item.BucketId,
                            PpsSessionId = item.PpsSessionId,
                            PpsTerminalId = item.PpsTerminalId,
                            TerminalName = item.TerminalName,
                            WonValue = item.WonValue,
                            InitialBalance = item.InitialBalance
                        }
                    );
                }
            }
            return result;
        }

        /// <summary>
        /// The integer BucketType is cast to the enum without validation, so a value with no
        /// defined member passes through unchanged. BucketName is not set here.
        /// </summary>
        public BucketInfoResponseDto Map(BucketInfoResponse item)
        {
            if (item != null)
            {
                return new BucketInfoResponseDto()
                {
                    BucketType = (BucketType)item.BucketType,
                    BucketEnabled = item.BucketEnabled
                };
            }

            return null;
        }

        /// <summary>
        /// Delegates each element to the single-item overload, so a null element becomes a null
        /// entry and positions and count are preserved.
        /// </summary>
        public IList<BucketsToExpireResponseDto> Map(IList<BucketsToExpireManualResponse> items)
        {
            var result = new List<BucketsToExpireResponseDto>();

            if (items != null)
            {
                foreach (var item in items)
                {
                    result.Add(Map(item));
                }
            }

            return result;
        }

        public BucketsToExpireResponseDto Map(BucketsToExpireManualResponse item)
        {
            BucketsToExpireResponseDto output = null;
            if (item != null)
            {
                output = new BucketsToExpireResponseDto()
                {
                    BucketId = item.BucketId,
                    CustomerId = item.CustomerId,
                    Value = item.Value
                };
            }

            return output;
        }

        /// <summary>
        /// Same pattern as above: null list to empty list, null elements kept as null entries.
        /// </summary>
        public IList<BucketProfileResponseDto> Map(IList<BucketProfileResponse> items)
        {
            var result = new List<BucketProfileResponseDto>();

            if (items != null)
            {
                foreach (var item in items)
                {
                    result.Add(Map(item));
                }
            }

            return result;
        }

        /// <summary>
        /// BucketId and BucketType arrive as integers and are cast to their enums, unchecked, as in
        /// the other inbound mappings.
        /// </summary>
        public BucketProfileResponseDto Map(BucketProfileResponse item)
        {
            BucketProfileResponseDto output = null;
            if (item != null)
            {
                output = new BucketProfileResponseDto()
                {
                    BucketId = (BucketId)item.BucketId,
                    BucketName = item.BucketName,
                    BucketType = (BucketType)item.BucketType,
                    Enabled = item.Enabled,
                    LimitByDay = item.LimitByDay,
                    LimitByPlayer = item.LimitByPlayer,
                    PermissionAdd = item.PermissionAdd,
                    PermissionSet = item.PermissionSet,
                    PermissionSubtract = item.PermissionSubtract,
                    ProfileId = item.ProfileId,
                };
            }

            return output;
        }

        /// <summary>
        /// Outbound counterpart of the profile list mapping, delegating each element to the
        /// overload below.
        /// </summary>
        public IList<BucketProfileRequest> Map(IList<BucketProfileRequestDto> items)
        {
            var result = new List<BucketProfileRequest>();

            if (items != null)
            {
                foreach (var item in items)
                {
                    result.Add(Map(item));
                }
            }

            return result;
        }
        /// <summary>
        /// Reverses the response mapping above: the enums are cast back to int for the data model.
        /// </summary>
        public BucketProfileRequest Map(BucketProfileRequestDto item)
        {
            BucketProfileRequest output = null;
            if (item != null)
            {
                output = new BucketProfileRequest()
                {
                    BucketId = (int)item.BucketId,
                    BucketName = item.BucketName,
                    BucketType = (int)item.BucketType,
                    Enabled = item.Enabled,
                    LimitByDay = item.LimitByDay,
                    LimitByPlayer = item.LimitByPlayer,
                    PermissionAdd = item.PermissionAdd,
                    PermissionSet = item.PermissionSet,
                    PermissionSubtract = item.PermissionSubtract,
                    ProfileId = item.ProfileId
                };
            }

            return output;
        }

        /// <summary>
        /// The GUI and cashier flags are both taken from the same three profile permissions, so the
        /// two sets of flags always match. The profile object itself is attached as it is.
        /// </summary>
        public BucketPropertiesResponseDto Map(BucketProfileResponseDto item)
        {
            BucketPropertiesResponseDto output = null;
            if (item != null)
            {
                output = new BucketPropertiesResponseDto();
                output.GuiCanAdd = item.PermissionAdd;
                output.GuiCanSet = item.PermissionSet;
                output.GuiCanSub = item.PermissionSubtract;
                output.CashierCanAdd = item.PermissionAdd;
                output.CashierCanSet = item.PermissionSet;
                output.CashierCanSub = item.PermissionSubtract;
                output.BucketProfile = item;
            }

            return output;
        }

        /// <summary>
        /// Only name, type and enabled flag are filled; BucketId, limits, permissions and ProfileId
        /// keep their default values.
        /// </summary>
        public BucketProfileResponseDto Map(BucketInfoResponseDto item)
        {
            BucketProfileResponseDto output = null;
            if (item != null)
            {
                output = new BucketProfileResponseDto()
                {
                    BucketName = item.BucketName,
                    BucketType = item.BucketType,
                    Enabled = item.BucketEnabled,
                };
            }

            return output;
        }

        /// <summary>
        /// Copies bucket, customer and value one for one; a null list gives an empty list.
        /// </summary>
        public IList<CustomerBucketsToExpireRequestDto> Map(IList<BucketsToExpireResponseDto> items)
        {
            var result = new List<CustomerBucketsToExpireRequestDto>();

            if (items != null)
            {
                foreach (var item in items)
                {
                    result.Add(
                        new CustomerBucketsToExpireRequestDto()
                        {
                            BucketId = item.BucketId,
                            CustomerId = item.CustomerId,
                            Value = item.Value
                        }
                    );
                }
            }

            return result;
        }

        public GetCurrentAmountGrantedResponseDto Map(GetCurrentAmountGrantedResponse item)
        {
            GetCurrentAmountGrantedResponseDto output = null;
            if (item != null)
            {
                output = new GetCurrentAmountGrantedResponseDto()
                {
                    AmountGrantedDay = item.AmountGrantedDay,
                    AmountGrantedPlayer = item.AmountGrantedPlayer
                };
            }

            return output;
        }

        /// <summary>
        /// The BucketId enum is cast to int because the data-model request holds it as an integer.
        /// </summary>
        public GetCurrentAmountGrantedRequest Map(GetCurrentAmountGrantedRequestDto item)
        {
            GetCurrentAmountGrantedRequest output = null;
            if (item != null)
            {
                output = new GetCurrentAmountGrantedRequest()
                {
                    AccountId = item.AccountId,
                    BucketId = (int)item.BucketId,
                    UserId = item.UserId
                };
            }

            return output;
        }

        /// <summary>
        /// The boolean FactorK is encoded as an integer flag: true becomes 1 and false becomes 0,
        /// while FactorA and FactorB are copied as they are.
        /// </summary>
        public GetCalculatedMultiplierRequestDto Map(BucketDto item)
        {
            GetCalculatedMultiplierRequestDto output = null;
            if (item != null)
            {
                output = new GetCalculatedMultiplierRequestDto()
                {
                    BucketId = item.BucketId,
                    FactorA = item.FactorA,
                    FactorB = item.FactorB,
                    FactorK = item.FactorK ? 1 : 0
                };
            }

            return output;
        }

        /// <summary>
        /// Reshapes a limit-check request into a granted-amount request carrying the same account,
        /// bucket and user ids.
        /// </summary>
        public GetCurrentAmountGrantedRequestDto Map(IsBucketLimitExceededRequestDto item)
        {
            GetCurrentAmountGrantedRequestDto output = null;
            if (item != null)
            {
                output = new GetCurrentAmountGrantedRequestDto()
                {
                    AccountId = item.AccountId,
                    BucketId = item.BucketId,
                    UserId = item.UserId
                };
            }

            return output;
        }
        /// <summary>
        /// The nested profile list goes through the list overload above, so a null list becomes an
        /// empty list, not null.
        /// </summary>
        public UpdateBucketByProfileRequest Map(UpdateBucketByProfileRequestDto item)
        {
            UpdateBucketByProfileRequest output = null;
            if (item != null)
            {
                output = new UpdateBucketByProfileRequest()
                {
                    ProfileId = item.ProfileId,
                    ListBucketProfile = Map(item.ListBucketProfile)
                };
            }

            return output;
        }
        /// <summary>
        /// Only the two filter flags are carried over.
        /// </summary>
        public GetBucketsIdRequest Map(GetBucketsIdRequestDto item)
        {
            GetBucketsIdRequest output = null;
            if (item != null)
            {
                output = new GetBucketsIdRequest()
                {
                    IncludeBucketSubsetLevel = item.IncludeBucketSubsetLevel,
                    OnlyEnabledBuckets = item.OnlyEnabledBuckets,
                };
            }

            return output;
        }
        /// <summary>
        /// BucketId and BucketType are cast from integers to their enums; Name, StrValue and Value
        /// are copied.
        /// </summary>
        public GetBucketsByUserResponseDto Map(GetBucketsByUserResponse item)
        {
            GetBucketsByUserResponseDto output = null;
            if (item != null)
            {
                output = new GetBucketsByUserResponseDto()
                {
                    BucketId = (BucketId)item.BucketId,
                    BucketType = (BucketType)item.BucketType,
                    Name = item.Name,
                    StrValue = item.StrValue,
                    Value = item.Value
                };
            }

            return output;
        }

        /// <summary>
        /// Null list gives an empty list; null elements are kept as null entries by the single-item
        /// overload.
        /// </summary>
        public IList<GetBucketsByUserResponseDto> Map(IList<GetBucketsByUserResponse> items)
        {
            var result = new List<GetBucketsByUserResponseDto>();

            if (items != null)
            {
                foreach (var item in items)
                {
                    result.Add(Map(item));
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the update outcome: log message, new and old values and status.
        /// </summary>
        public BucketsUpdateResponseDto Map(BucketsUpdateResponse bucketsUpdateResponse)
        {
            BucketsUpdateResponseDto output = null;
            if (bucketsUpdateResponse != null)
            {
                output = new BucketsUpdateResponseDto()
                {
                    LogMessage = bucketsUpdateResponse.LogMessage,
                    NewValue = bucketsUpdateResponse.NewValue,
                    OldValue = bucketsUpdateResponse.OldValue,
                    Status = bucketsUpdateResponse.Status
                };
            }

            return output;
        }
        /// <summary>
        /// Straight field-by-field copy; no value is converted or checked.
        /// </summary>
        public UpdateCustomerBucketRequest Map(UpdateCustomerBucketRequestDto filter)
        {
            UpdateCustomerBucketRequest output = null;

            if (filter != null)
            {
                output = new UpdateCustomerBucketRequest()
                {
                    AccountId = filter.AccountId,
                    BucketId = filter.BucketId,
                    ForceNotUpdateLevelPoints = filter.ForceNotUpdateLevelPoints,
                    GamingDay = filter.GamingDay,
                    InitialValue = filter.InitialValue,
                    Operation = filter.Operation,
                    ParamBuckets = filter.ParamBuckets,
                    UpdateCustomerBucketAmount = filter.UpdateCustomerBucketAmount,
                    UpdateCustomerBucketByGamingDay = filter.UpdateCustomerBucketByGamingDay,
                    Value = filter.Value,
                };
            }

            return output;
        }

        public GetBucketMultiplierRequest Map(
            GetBucketMultiplierRequestDto item)
        {
            GetBucketMultiplierRequest output = null;
            if (item != null)
            {
                output = new GetBucketMultiplierRequest()
                {
                    BucketId = item.BucketId,
                    LevelId = item.LevelId,
                    TerminalId = item.TerminalId
                };
            }

            return output;
        }

        /// <summary>
        /// Delegates each element to the overload below, keeping order and null entries.
        /// </summary>
        public IList<BucketsByAccountDto> Map(IList<BucketsByAccount> items)
        {
            var result = new List<BucketsByAccountDto>();

            if (items != null)
            {
                foreach (var item in items)
                {
                    result.Add(Map(item));
                }
            }

            return result;
        }
        public BucketsByAccountDto Map(BucketsByAccount item)
        {
            BucketsByAccountDto output = null;
            if (item != null)
            {
                output = new BucketsByAccountDto()
                {
                    BucketId = item.BucketId,
                    AFactor = item.AFactor,
                    BFactor = item.BFactor,
                    KFactor = item.KFactor,
                    Value = item.Value
                };
            }

            return output;
        }

        /// <summary>
        /// Builds one DataTable row per item in the schema from CreateTableStructure;
        /// CalculationType and TodayOpening travel beside the table.
        /// </summary>
        public BatchUpdateBucketsRequest Map(BatchUpdateBucketsRequestDto item)
        {
            BatchUpdateBucketsRequest output = null;
            if (item != null)
            {
                // > Map output DataTable
                output = new BatchUpdateBucketsRequest()
                {
                    DataTable = CreateTableStructure(),
                    CalculationType = item.CalculationType,
                    TodayOpening = item.TodayOpening
                };
                // Rows are added in item order, so the table keeps the order of the request's
                // Items.
                foreach (BucketItemDto bucketItem in item.Items)
                {
                    // NewRow only creates a row with this table's columns; it joins the table only
                    // when it is added below.
                    DataRow dataRow = output.DataTable.NewRow();
                    dataRow["ACCOUNT_ID"] = bucketItem.AccountId;
                    // The enum is widened to long to match the Int64 BUCKET_ID column.
                    dataRow["BUCKET_ID"] = (long)bucketItem.BucketId;
                    // WonValue is rendered as decimal text by ToStringDecimal and parsed back, so
                    // the Decimal-typed WONVALUE column receives a plain decimal.
                    dataRow["WONVALUE"] = decimal.Parse(bucketItem.WonValue.ToStringDecimal());
                    dataRow["PPS_SESSION_ID"] = bucketItem.PpsSessionId;
                    dataRow["PPS_TERMINAL_ID"] = bucketItem.PpsTerminalId;
                    dataRow["INITIAL_BALANCE"] = bucketItem.InitialBalance;
                    // Column names here must match CreateTableStructure exactly; the DataRow
                    // indexer throws ArgumentException for a name the table does not have.
                    dataRow["TERMINAL_NAME"] = bucketItem.TerminalName;
                    output.DataTable.Rows.Add(dataRow);
                }
            }

            return output;
        }
        /// <summary>
        /// Returns a DTO with an Items list in every case; null input gives an empty list instead
        /// of null.
        /// </summary>
        public BatchUpdateBucketsResponseDto Map(BatchUpdateBucketsResponse item)
        {
            // > Map output dto
            var outputDto = new BatchUpdateBucketsResponseDto() { Items = new List<BucketItemDto>() };

            if (item != null)
            {
                if (item.DataTable.Rows != null)
                {
                    for (var i = 0; i < item.DataTable.Rows.Count; i++)
                    {
                        var bucketItem = new BucketItemDto();

                        // BUCKET_ID is read through Convert.ToInt32 because the column holds Int64
                        // values; unboxing a boxed long directly as int would throw
                        // InvalidCastException.
                        bucketItem.BucketId = (BucketId)System.Convert.ToInt32(item.DataTable.Rows[i]["BUCKET_ID"]);
                        // These direct casts unbox, so each cell must hold exactly an Int64; a
                        // DBNull or other type throws InvalidCastException.
                        bucketItem.AccountId = (long)item.DataTable.Rows[i]["ACCOUNT_ID"];
                        bucketItem.PpsSessionId = (long)item.DataTable.Rows[i]["PPS_SESSION_ID"];
                        bucketItem.PpsTerminalId = (long)item.DataTable.Rows[i]["PPS_TERMINAL_ID"];
                        // ToString on a DBNull cell gives an empty string, so a missing terminal
                        // name becomes "".
                        bucketItem.TerminalName = item.DataTable.Rows[i]["TERMINAL_NAME"].ToString();
                        // Unboxing casts again: both cells must hold decimals, and a DBNull would
                        // throw.
                        bucketItem.WonValue = (decimal)item.DataTable.Rows[i]["WONVALUE"];
                        bucketItem.InitialBalance = (decimal)item.DataTable.Rows[i]["INITIAL_BALANCE"];

                        outputDto.Items.Add(bucketItem);
                    }
                }
            }

            return outputDto;
        }

        /// <summary>
        /// Declares the batch table schema shared by both batch Map methods; names and types must
        /// stay aligned with their indexers. Type.GetType with these names resolves to long,
        /// decimal and string. INITIAL_BALANCE and TERMINAL_NAME get defaults of 0 and "" for rows
        /// that never set them.
        /// </summary>
        private DataTable CreateTableStructure()
        {
            var tbl = new DataTable
            {
                Columns = {
                    { "ACCOUNT_ID",      System.Type.GetType("System.Int64") },
                    { "BUCKET_ID",       System.Type.GetType("System.Int64") },
                    { "WONVALUE",        System.Type.GetType("System.Decimal") },
                    { "PPS_SESSION_ID",  System.Type.GetType("System.Int64") },
                    { "PPS_TERMINAL_ID", System.Type.GetType("System.Int64") }
                }
            };
            tbl.Columns.Add("INITIAL_BALANCE", System.Type.GetType("System.Decimal")).DefaultValue = 0;
            tbl.Columns.Add("TERMINAL_NAME", System.Type.GetType("System.String")).DefaultValue = "";
            return tbl;
        }


        /// <summary>
        /// Builds each result inline instead of through a single-item overload; a null list gives
        /// an empty list.
        /// </summary>
        public IList<BucketDataResponseDto> Map(IList<BucketDataResponse> items)
        {
            IList<BucketDataResponseDto> output = new List<BucketDataResponseDto>();

            if (items != null)
            {
                foreach (BucketDataResponse item in items)
                {
                    output.Add(
                        new BucketDataResponseDto()
                        {
                            ExpirationDate = item.ExpirationDate,
                            ExpirationDays = item.ExpirationDays,
                            Id = item.Id,
                            Name = item.Name
                        }
                    );
                }
            }

            return output;
        }

        /// <summary>
        /// Flattens the nested TerminalInfo into terminal id, currency code and points multiplier.
        /// TerminalInfo is dereferenced without a check, so it must be non-null whenever item is.
        /// </summary>
        public CalculateAccountBucketsRequestDto Map(ComputeWonBucketsRequestDto item)
        {
            CalculateAccountBucketsRequestDto output = null;
            if (item != null)
            {
                output = new CalculateAccountBucketsRequestDto()
                {
                    AccountId = item.AccountId,
                    CoinIn = item.CoinIn,
                    CoinInNationalCurrency = item.CoinInNationalCurrency,
                    TerminalId = item.TerminalInfo.TerminalId,
                    TerminalCurrencyCode = item.TerminalInfo.CurrencyCode,
                    TerminalPvPointsMultiplier = item.TerminalInfo.PvPointsMultiplier,
                    PlaySessionId = item.PlaySessionId
                };
            }

            return output;
        }
    }
}
