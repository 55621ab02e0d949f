namespace Bralavia.Buckets.Application.Services.Interfaces
{
    /// <summary>
    /// Object base interface.
    /// </summary>
    public interface IObjectBase
    {
        /// <summary>
        /// String conversion override.
        /// </summary>
        /// <returns>Infomation about the class.</returns>
        new string ToString();
    }
}
