namespace Norlatia.Services.Interfaces;

public interface IConnectivityService
{
    /// <summary>Throws when the device has no internet access.</summary>
    void EnsureConnected();
}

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
