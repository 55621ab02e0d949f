namespace Bralavia.Buckets.Application.Services.Interfaces
{
    /// <summary>
    /// Encapsulate access to some WSI.Common tools.
    /// </summary>
    public interface IMiscService
    {
        /// <summary>
        /// Indicates if can use mexico route.
        /// </summary>
        bool MexicoRouteEnabled { get; }

        /// <summary>
        /// Indicates if GamingHallMode is enabled
        /// </summary>
        bool IsGamingHallModeEnabled { get; }
    }
}
