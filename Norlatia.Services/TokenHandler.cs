using Norlatia.Models.Dto;
using System.Net;
using System.Net.Http.Json;

namespace Norlatia.Services;
internal class TokenHandler : DelegatingHandler
{
    public TokenHandler()
    {
#if ANDROID
        var androidHandler = new Xamarin.Android.Net.AndroidMessageHandler();
        androidHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        };
        InnerHandler = androidHandler;
#else
        InnerHandler = new HttpClientHandler();
#endif
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var accessToken = await SecureStorage.Default.GetAsync("access_token");
        if (accessToken != null)
        {
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
        }

        var response = await base.SendAsync(request, cancellationToken);

        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            accessToken = await RefreshTokenAsync(cancellationToken);
            if (accessToken != null)
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                response.Dispose();
                response = await base.SendAsync(request, cancellationToken);
            }
        }
        return response;
    }

    private async Task<string?> RefreshTokenAsync(CancellationToken cancellationToken)
    {
        var refreshToken = await SecureStorage.Default.GetAsync("refresh_token");

        if (refreshToken == null)
        {
            return null;
        }

        var refreshModel = new RefreshTokenDto() { RefreshToken = refreshToken, };

        var refresh = await new HttpClient().PostAsJsonAsync(Preferences.Default.Get("server", "https://dev.tablegame.example") + "/api/refresh-token", refreshModel, cancellationToken);
        if (refresh.IsSuccessStatusCode)
        {
            var content = await refresh.Content.ReadFromJsonAsync<AccessTokenDto>();
            await SecureStorage.Default.SetAsync("access_token", content.AccessToken);
            return content.AccessToken;
        }

        return null;
    }
}
