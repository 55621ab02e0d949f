/*
 * Empty legacy enums, plus PROMOTION_TYPE, whose two members are numbered 0 and 1 in order.
 */
namespace Bralavia.Constants.Legacy
{
    public enum ENUM_DRAW_CONFIGURATION
    {
    }

    public enum RECHARGE_ERROR_CODE
    {
    }
}

namespace Bralavia.Constants.Legacy.CashDeskDraw
{
    public enum PrizeType
    {
    }
}

namespace Bralavia.Constants.Legacy.Promotions
{
    public enum PROMOTION_TYPE
    {
        PROMOTION_TYPE_POINTS_TO_CREDIT,
        PROMOTION_TYPE_POINTS_TO_CREDIT_RE,
    }
}
