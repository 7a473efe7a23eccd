/*
 * Keeps the signed-in user and team settings in memory. LoginAsync signs in through the system web
 * authenticator and stores both tokens in SecureStorage, while InitializeUserAsync starts from
 * tokens already stored. Both then run the same steps in order: fetch the profile, fetch team
 * settings (which ScoreboardsService reads for medals), and register the device for push
 * notifications. Logout deletes both stored tokens and resets the two preferences.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;
using Plugin.Firebase.CloudMessaging;

namespace Norlatia.Services;
public class UserService : IUserService
{
    private readonly IHttpClient _httpClient;
    private readonly ITeamService _teamService;

    /// <summary>
    /// Stays null until LoginAsync or InitializeUserAsync fetches the profile.
    /// </summary>
    private CurrentUserDto? _currentUserDto;
    private TeamSettings? _currentTeamSettings;

    public CurrentUserDto? CurrentUser
    {
        get
        {
            return _currentUserDto;
        }
    }

    public TeamSettings? CurrentTeamSettings 
    {
        get
        {
            return _currentTeamSettings;
        }
    }

    public UserService(IHttpClient httpClient, ITeamService teamService)
    {
        _httpClient = httpClient;
        _teamService = teamService;
    }

    public async Task<bool> LoginAsync()
    {

        // Uses the same "server" preference and default as DefaultHttpClient, so sign-in and API
        // calls go to the same host.
        string authorizationEndpoint = Preferences.Default.Get("server", "https://dev.tablegame.example") + "/account/login?app=maui";

        WebAuthenticatorOptions authenticationOptions = new WebAuthenticatorOptions()
        {
            Url = new Uri(authorizationEndpoint),
            CallbackUrl = new Uri("norlatia://"),
        };

        var authResult = await WebAuthenticator.Default.AuthenticateAsync(authenticationOptions);

        if (authResult != null)
        {
            // The tokens are stored before GetMeAsync because TokenHandler reads access_token from
            // SecureStorage for every request.
            await SecureStorage.Default.SetAsync("access_token", authResult.AccessToken);
            await SecureStorage.Default.SetAsync("refresh_token", authResult.RefreshToken);


            var user = await GetMeAsync();
            _currentUserDto = user;

            var settings = await _teamService.GetTeamSettings();
            _currentTeamSettings = settings;

            await SubscribeToPushNotificationsAsync();

            return true; 
        }

        return false;
    }

    public async Task<CurrentUserDto> GetMeAsync()
    {
        return await _httpClient.GetAsync<CurrentUserDto>("/api/account/me");
    }

    private async Task SubscribeToPushNotificationsAsync()
    {
        await CrossFirebaseCloudMessaging.Current.CheckIfValidAsync();

        var result = await CrossFirebaseCloudMessaging.Current.GetTokenAsync();

        // "NONE" marks a missing id. A new GUID is then generated and saved, so the same device id
        // is reused on every later subscription.
        var deviceId = Preferences.Default.Get<string>("deviceId", "NONE");
        if (deviceId == "NONE")
        {
            deviceId = Guid.NewGuid().ToString();
            Preferences.Default.Set<string>("deviceId", deviceId);
        }

        // The device id fills both BrowserId and Endpoint, and the platform name fills both
        // DeviceOs and Browser.
        var model = new PushNotificationSubscribeModel()
        {
            Device = new SubscribeDeviceInfo()
            {
                DeviceOs = DeviceInfo.Current.Platform.ToString(),
                BrowserVersion = DeviceInfo.Current.VersionString,
                BrowserId = deviceId,
                Browser = DeviceInfo.Current.Platform.ToString(), // android ou ios
            },
            Provider = PushNotificationProvider.Expo,
            Token = result,
            Endpoint = deviceId,
        };

        // force=true is sent on every login and initialization.
        await _httpClient.PostAsync($"/api/push-notifications/subscribe?force=true", model);
    }

    public async Task<bool> InitializeUserAsync()
    {
        var accessToken = await SecureStorage.Default.GetAsync("access_token");
        var refreshToken = await SecureStorage.Default.GetAsync("refresh_token");

        // Both tokens must be non-empty, but they are not checked for expiry here. A stale access
        // token leads to a 401 that TokenHandler answers by refreshing it.
        if (!string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(refreshToken))
        {
            var user = await GetMeAsync();
            _currentUserDto = user;

            var settings = await _teamService.GetTeamSettings();
            _currentTeamSettings = settings;

            await SubscribeToPushNotificationsAsync();

            return true;
        }

        return false;
    }

    public void Logout()
    {
        // The two preferences are reset by writing null.
        Preferences.Set("auth", null);
        Preferences.Set("loggedUser", null);
        SecureStorage.Default.Remove("access_token");
        SecureStorage.Default.Remove("refresh_token");
    }
}
