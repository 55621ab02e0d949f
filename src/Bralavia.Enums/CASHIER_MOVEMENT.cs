namespace Bralavia.Enums
{
    /// <summary>
    /// Cashier movement codes. Bucket codes are a base, a multiple of 100, plus the bucket id.
    /// </summary>
    public enum CASHIER_MOVEMENT
    {
        BUCKETS_EXPIRED = 1100,
        BUCKETS_PAYMENT = 1200,
        BUCKETS_PAYMENT_CANCELLATION = 1300,
    }
}
