using WELVOLIA.Common;
using Bralavia.Buckets.Application.Services.Interfaces;

namespace Bralavia.Buckets.Application.Services;

/// <summary>
/// Class for services realted with Mex
/// </summary>
public class MiscService : IMiscService
{
    /// <summary>
    /// Flag to check if Mexico route is enabled
    /// </summary>
    public bool MexicoRouteEnabled => GeneralParam.GetBoolean("MexicoRoute", "Enabled", false);

    /// <summary>
    /// Flag for Gaming hall mode
    /// </summary>
    public bool IsGamingHallModeEnabled => Misc.IsGamingHallModeEnabled();
}
