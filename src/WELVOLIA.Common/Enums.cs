namespace WELVOLIA.Common
{
    /// <summary>
    /// ACCOUNT_MOVEMENTS.AM_TYPE. Bucket types are a base, a multiple of 100, plus the bucket id;
    /// each manual range runs from its base to its last value.
    /// </summary>
    public enum MovementType
    {
        BucketsExpired = 1100,
        BucketsManualAdd = 1200,
        BucketsManualAddLast = 1299,
        BucketsManualSub = 1300,
        BucketsManualSubLast = 1399,
        BucketsManualSet = 1400,
        BucketsManualSetLast = 1499,
        PaymentTicketCash = 1500,
        PaymentTicketCancellation = 1600,
    }

    public enum OperationCode
    {
        BUCKETS_EXPIRED,
        BUCKETS_PAYMENT,
        BUCKETS_PAYMENT_CANCELLATION,
        PROMOTION_AUTO_CASH_IN,
    }

    public enum ACCOUNT_PROMO_CREDIT_TYPE
    {
        NR2,
    }

    public enum TerminalTypes
    {
    }

    /// <summary>
    /// Compared with an int: 1 is online and 2 offline; a request that never sets it carries 0.
    /// </summary>
    public static class ElpModes
    {
        public const int NoElp = 0;
    }
}

namespace WELVOLIA.Common.MultiPromos
{
    public class AccountInfo
    {
        public long AccountId { get; set; }

        public int HolderLevel { get; set; }
    }

    public class AccountBalance
    {
    }
}
