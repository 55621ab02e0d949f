namespace Bralavia.Constants.Legacy.Buckets
{
    /// <summary>
    /// Bucket ids; they stay under 100, since movement codes are a base plus the bucket id.
    /// </summary>
    public enum BucketId
    {
        Points = 1,
        RankingLevelPoints = 2,
        CreditNr = 3,
        CreditRe = 4,
        Comp1 = 5,
        Comp2 = 6,
        Comp3 = 7,
        RankingLevelPointsGenerated = 8,
        RankingLevelPointsDiscretional = 9,
    }

    /// <summary>
    /// Bucket types; each has the number of the bucket id it belongs to.
    /// </summary>
    public enum BucketType
    {
        Unknown = 0,
        Points = 1,
        RankingLevelPoints = 2,
        CreditNonRedeemable = 3,
        Credit = 4,
        Comp1 = 5,
        Comp2 = 6,
        Comp3 = 7,
        RankingLevelPointsGenerated = 8,
        RankingLevelPointsDiscretional = 9,
        PromotionTwoCreditNonRedeemable = 10,
    }

    public enum BucketOperation
    {
        Add,
        Sub,
        Set,
        AddDecrement,
        SubIncrement,
        SaleChips,
        PurchaseChips,

        /// <summary>
        /// Expiry takes the value read off the balance.
        /// </summary>
        Expire = Sub,

        /// <summary>
        /// A points payment deducts.
        /// </summary>
        SubCredit = Sub,

        /// <summary>
        /// A payment's cancellation adds back.
        /// </summary>
        AddCredit = Add,
    }

    public enum BucketCalculationType
    {
        ByLevels = 1,
        ByProviderAndDenomination,
        ByTodayPlayed,
        CalculateAndAffect,
    }

    public enum BucketUnits
    {
        Units,
        Currency,
    }

    /// <summary>
    /// Devices a bucket is shown on, one 32-bit flag each.
    /// </summary>
    [System.Flags]
    public enum BucketVisibility : uint
    {
    }
}
