namespace Norlatia.Services.Interfaces;

public interface IConnectivityService
{
    /// <summary>Throws when the device has no internet access.</summary>
    void EnsureConnected();
}
