namespace WELVOLIA.Common
{
    public static class AccountPromotionCreditTypes
    {
        /// <summary>
        /// The display name of a promotion credit type; defaultName for a type that has none.
        /// </summary>
        public static string GetName(ACCOUNT_PROMO_CREDIT_TYPE type, string defaultName)
        {
            switch (type)
            {
                case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
                    return "Promotional non-redeemable credit 2";
                default:
                    return defaultName;
            }
        }
    }
}
