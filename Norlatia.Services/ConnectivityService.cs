using Norlatia.Services.Interfaces;

namespace Norlatia.Services;

/// <summary>
/// Connectivity on MAUI's Connectivity: every request first checks the device has internet access.
/// </summary>
public class ConnectivityService : IConnectivityService
{
    public void EnsureConnected()
    {
        if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
        {
            throw new HttpRequestException("No internet connection");
        }
    }
}
