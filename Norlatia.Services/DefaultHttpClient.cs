/*
 * Wraps a single HttpClient so that every REST call in the services goes through one pipeline.
 * Each method first calls EnsureConnected on the connectivity service, then sends the request.
 * Request bodies are written with shared JSON options: camelCase property names and enums as
 * camelCase strings. A non-success status throws through EnsureSuccessStatusCode, and the typed
 * variants read the response body with the same options. The client is built once per instance,
 * with a TokenHandler that attaches bearer tokens, and relative URIs resolve against its base
 * address.
 */
using Norlatia.Services.Interfaces;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Norlatia.Services;

public class DefaultHttpClient : IHttpClient
{
    private HttpClient _httpClient;
    /// <summary>
    /// Shared by all instances and filled once in the static constructor, so requests and responses
    /// always use the same naming rules.
    /// </summary>
    private static JsonSerializerOptions jsonSerializerOptions;

    private readonly IConnectivityService _connectivityService;

    static DefaultHttpClient()
    {
        jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        }; 
        // Enums are written as camelCase strings, and allowIntegerValues lets numeric enum values
        // in responses still deserialize.
        jsonSerializerOptions.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true));
    }


    public DefaultHttpClient(IConnectivityService connectivityService)
    {
        // The base address is read from the "server" preference only here, so a later change to
        // that preference does not affect an existing instance.
        _httpClient = CreateHttpClient();
        _connectivityService = connectivityService;
    }

    public async Task<T> GetAsync<T>(string uri)
    {
        _connectivityService.EnsureConnected();
        var response = await _httpClient.GetAsync(uri);
        response.EnsureSuccessStatusCode();
        // If the response body is the JSON literal null, the result is the default of T.
        return await response.Content.ReadFromJsonAsync<T>(jsonSerializerOptions);
    }

    public async Task PostAsync(string uri, object data)
    {
        _connectivityService.EnsureConnected();
        var response = await _httpClient.PostAsJsonAsync(uri, data, jsonSerializerOptions);
        response.EnsureSuccessStatusCode();
    }

    public async Task PatchAsync(string uri, object data)
    {
        _connectivityService.EnsureConnected();
        var response = await _httpClient.PatchAsJsonAsync(uri, data, jsonSerializerOptions);
        response.EnsureSuccessStatusCode();
    }

    public async Task<T> PostAsync<T>(string uri, object data)
    {
        _connectivityService.EnsureConnected();
        var response = await _httpClient.PostAsJsonAsync(uri, data, jsonSerializerOptions);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(jsonSerializerOptions);
    }

    public async Task PutAsync(string uri, object data)
    {
        _connectivityService.EnsureConnected();
        var response =  await _httpClient.PutAsJsonAsync(uri, data, jsonSerializerOptions);
        response.EnsureSuccessStatusCode();
    }

    public async Task<T> PutAsync<T>(string uri, object data)
    {
        _connectivityService.EnsureConnected();
        var response = await _httpClient.PutAsJsonAsync(uri, data, jsonSerializerOptions);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(jsonSerializerOptions);
    }

    public async Task DeleteAsync(string uri)
    {
        _connectivityService.EnsureConnected();
        var response = await _httpClient.DeleteAsync(uri);
        response.EnsureSuccessStatusCode();
    }

    private HttpClient CreateHttpClient()
    {
        // Requests pass through TokenHandler before reaching the network, and each one is cut off
        // after 30 seconds.
        var client = new HttpClient(new TokenHandler())
        {
            BaseAddress = new Uri(Preferences.Default.Get("server", "https://dev.tablegame.example")),
            Timeout = TimeSpan.FromSeconds(30),
        };

        return client;
    }
}
