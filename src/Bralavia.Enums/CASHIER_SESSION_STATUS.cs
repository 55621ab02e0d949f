/*
 * Declares an enum with no members, so values exist only through casts.
 */
namespace Bralavia.Enums
{
    public enum CASHIER_SESSION_STATUS
    {
    }
}
