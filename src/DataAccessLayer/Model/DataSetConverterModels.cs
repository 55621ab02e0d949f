using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Buckets.Application.Services;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.DataAccessLayer.Model;

/// <summary>
/// BatchUpdateBucketsRequest class
/// </summary>
public class BatchUpdateBucketsRequest : ObjectBase<BatchUpdateBucketsRequest>
{
    /// <summary>
    /// DataTable property
    /// </summary>
    public DataTable DataTable { get; set; }

    /// <summary>
    /// TodayOpening property
    /// </summary>
    public DateTime TodayOpening { get; set; }

    /// <summary>
    /// CalculationType property
    /// </summary>
    public BucketCalculationType CalculationType { get; set; } = BucketCalculationType.CalculateAndAffect;
}

/// <summary>
/// BatchUpdateBucketsResponse class
/// </summary>
public class BatchUpdateBucketsResponse : ObjectBase<BatchUpdateBucketsResponse>
{
    /// <summary>
    /// DataTable property
    /// </summary>
    public DataTable DataTable { get; set; }
}

/// <summary>
/// BucketDataResponse class
/// </summary>
public class BucketDataResponse : ObjectBase<BucketDataResponse>
{
    /// <summary>
    /// Id property
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Name property
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// ExpirationDays property
    /// </summary>
    public int ExpirationDays { get; set; }

    /// <summary>
    /// ExpirationDate property
    /// </summary>
    public string ExpirationDate { get; set; }
}

/// <summary>
/// BucketInfoResponse class
/// </summary>
public class BucketInfoResponse : ObjectBase<BucketInfoResponse>
{
    /// <summary>
    /// BucketName property
    /// </summary>
    public string BucketName { get; set; }

    /// <summary>
    /// BucketEnabled property
    /// </summary>
    public bool BucketEnabled { get; set; }

    /// <summary>
    /// BucketType property
    /// </summary>
    public long BucketType { get; set; }
}

/// <summary>
/// BucketProfileResponse class
/// </summary>
public class BucketProfileResponse : ObjectBase<BucketProfileResponse>
{
    /// <summary>
    /// BucketId property
    /// </summary>
    public long BucketId { get; set; }

    /// <summary>
    /// BucketName property
    /// </summary>
    public string BucketName { get; set; }

    /// <summary>
    /// BucketType property
    /// </summary>
    public long BucketType { get; set; }

    /// <summary>
    /// Enabled property
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// ProfileId property
    /// </summary>
    public long ProfileId { get; set; }

    /// <summary>
    /// PermissionAdd property
    /// </summary>
    public bool PermissionAdd { get; set; }

    /// <summary>
    /// PermissionSet property
    /// </summary>
    public bool PermissionSet { get; set; }

    /// <summary>
    /// PermissionSubtract property
    /// </summary>
    public bool PermissionSubtract { get; set; }

    /// <summary>
    /// LimitByDay property
    /// </summary>
    public decimal LimitByDay { get; set; }

    /// <summary>
    /// LimitByPlayer property
    /// </summary>
    public decimal LimitByPlayer { get; set; }
}

/// <summary>
/// BucketProfileRequest class
/// </summary>
public class BucketProfileRequest : ObjectBase<BucketProfileRequest>
{
    /// <summary>
    /// BucketId property
    /// </summary>
    public long BucketId { get; set; }

    /// <summary>
    /// BucketName property
    /// </summary>
    public string BucketName { get; set; }

    /// <summary>
    /// BucketType property
    /// </summary>
    public long BucketType { get; set; }

    /// <summary>
    /// Enabled property
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// ProfileId property
    /// </summary>
    public long ProfileId { get; set; }

    /// <summary>
    /// PermissionAdd property
    /// </summary>
    public bool PermissionAdd { get; set; }

    /// <summary>
    /// PermissionSet property
    /// </summary>
    public bool PermissionSet { get; set; }

    /// <summary>
    /// PermissionSubtract property
    /// </summary>
    public bool PermissionSubtract { get; set; }

    /// <summary>
    /// LimitByDay property
    /// </summary>
    public decimal LimitByDay { get; set; }

    /// <summary>
    /// LimitByPlayer property
    /// </summary>
    public decimal LimitByPlayer { get; set; }
}

/// <summary>
/// BucketsUpdateResponse class
/// </summary>
public class BucketsUpdateResponse : ObjectBase<BucketsUpdateResponse>
{
    /// <summary>
    /// Status property
    /// </summary>
    public bool Status { get; set; }

    /// <summary>
    /// OldValue property
    /// </summary>
    public decimal OldValue { get; set; }

    /// <summary>
    /// NewValue property
    /// </summary>
    public decimal NewValue { get; set; }

    /// <summary>
    /// LogMessage property
    /// </summary>
    public string LogMessage { get; set; }
}

/// <summary>
/// GetBucketMultiplierRequest class
/// </summary>
public class GetBucketMultiplierRequest : ObjectBase<GetBucketMultiplierRequest>
{
    /// <summary>
    /// Terminal id property
    /// </summary>
    public int TerminalId { get; set; }

    /// <summary>
    /// BucketId property
    /// </summary>
    public BucketId BucketId { get; set; }

    /// <summary>
    /// LevelId property
    /// </summary>
    public int LevelId { get; set; }
}

/// <summary>
/// GetBucketsByUserResponse class
/// </summary>
public class GetBucketsByUserResponse : ObjectBase<GetBucketsByUserResponse>
{
    /// <summary>
    /// Name property
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Value property
    /// </summary>
    public decimal Value { get; set; }

    /// <summary>
    /// BucketId property
    /// </summary>
    public long BucketId { get; set; }

    /// <summary>
    /// StrValue property
    /// </summary>
    public string StrValue { get; set; }

    /// <summary>
    /// BucketType property
    /// </summary>
    public int BucketType { get; set; }
}

/// <summary>
/// GetBucketsIdRequest class
/// </summary>
public class GetBucketsIdRequest: ObjectBase<GetBucketsIdRequest>
{
    
    /// <summary>
    /// Flag for only Enables buckets
    /// </summary>
    public bool OnlyEnabledBuckets { get; set; }
    
    /// <summary>
    /// Flag for include or not the Subset Level Id (EE + customerId)
    /// </summary>
    public bool IncludeBucketSubsetLevel { get; set; }
    
}

/// <summary>
/// GetCurrentAmountGrantedRequest class
/// </summary>
public class GetCurrentAmountGrantedRequest:  ObjectBase<GetCurrentAmountGrantedRequest>
{
    /// <summary>
    /// Bucket identifier.
    /// </summary>
    public long BucketId { get; set; }

    /// <summary>
    /// Account identifier on which to perform the operation.
    /// </summary>
    public long AccountId { get; set; }

    /// <summary>
    /// User identifier who requests the operation.
    /// </summary>
    public long UserId { get; set; }
}

/// <summary>
/// GetCurrentAmountGrantedResponse class
/// </summary>
public class GetCurrentAmountGrantedResponse: ObjectBase<GetCurrentAmountGrantedResponse>
{
    /// <summary>
    /// amount of bucket granted current day
    /// </summary>
    public decimal AmountGrantedDay { get; set; }

    /// <summary>
    /// amount of bucket granted currently by player
    /// </summary>
    public decimal AmountGrantedPlayer { get; set; }
}

/// <summary>
/// BucketsByAccount class
/// </summary>
public class BucketsByAccount: ObjectBase<BucketsByAccount>
{
    /// <summary>
    /// BucketId property
    /// </summary>
    public long BucketId { get; set; }

    /// <summary>
    /// AFactor property
    /// </summary>
    public decimal AFactor { get; set; }

    /// <summary>
    /// BFactor property
    /// </summary>
    public decimal BFactor { get; set; }

    /// <summary>
    /// KFactor property
    /// </summary>
    public bool KFactor { get; set; }

    /// <summary>
    /// Value property
    /// </summary>
    public decimal Value { get; set; }
}

/// <summary>
/// BucketsToExpireManualResponse class
/// </summary>
public class BucketsToExpireManualResponse: ObjectBase<BucketsToExpireManualResponse>
{
    /// <summary>
    /// BucketId property
    /// </summary>
    public long BucketId { get; set; }

    /// <summary>
    /// CustomerId property
    /// </summary>
    public long CustomerId { get; set; }

    /// <summary>
    /// Value property
    /// </summary>
    public decimal Value { get; set; }
}

/// <summary>
/// UpdateBucketByProfileRequest class
/// </summary>
public class UpdateBucketByProfileRequest : ObjectBase<UpdateBucketByProfileRequest>
{
    /// <summary>
    /// ListBucketProfile property
    /// </summary>
    public IList<BucketProfileRequest> ListBucketProfile { get; set; }
    
    /// <summary>
    /// ProfileId property
    /// </summary>
    public long ProfileId { get; set; }
}

/// <summary>
/// UpdateCustomerBucketRequest class
/// </summary>
public class UpdateCustomerBucketRequest : ObjectBase<UpdateCustomerBucketRequest>
{
    /// <summary>
    /// Account identifier on which to perform the operation.
    /// </summary>
    public long AccountId { get; set; }

    /// <summary>
    /// Bucket to update.
    /// </summary>
    public BucketId BucketId { get; set; }

    /// <summary>
    /// Initial value of the bucket.
    /// </summary>
    public decimal? InitialValue { get; set; }

    /// <summary>
    /// Value to apply.
    /// </summary>
    public decimal Value { get; set; }

    /// <summary>
    /// Operation to perform on the bucket.
    /// </summary>
    public BucketOperation Operation { get; set; }

    /// <summary>
    /// If true, then update the amount of the CustomerBuckets table. If false, dont.
    /// </summary>
    public bool UpdateCustomerBucketAmount { get; set; }

    /// <summary>
    /// If true, then update the gaming day of the CustomerBuckets table. If false, dont.
    /// </summary>
    public bool UpdateCustomerBucketByGamingDay { get; set; }

    /// <summary>
    /// Ignore the update of the level points of the table Customers.
    /// </summary>
    public bool ForceNotUpdateLevelPoints { get; set; }

    /// <summary>
    /// Gaming day
    /// </summary>
    public int GamingDay { get; set; }

    /// <summary>
    /// If true, then buckets of the parameters are taken. if false, the buckets that exits in the database are taken
    /// </summary>
    public bool ParamBuckets { get; set; }
}
