/*
 * Declares an enum with no members, so values exist only through casts.
 */
namespace Bralavia.Enums
{
    public enum GU_USER_TYPE
    {
    }
}
