/*
 * Abstracts HTTP calls by URI: the generic forms return the response as T, and the others return
 * nothing.
 */
namespace Norlatia.Services.Interfaces;

public interface IHttpClient
{
    Task<T> GetAsync<T>(string uri);
    Task PostAsync(string uri, object data);
    Task<T> PostAsync<T>(string uri, object data);
    Task PatchAsync(string uri, object data);
    Task PutAsync(string uri, object data);
    Task<T> PutAsync<T>(string uri, object data);
    Task DeleteAsync(string uri);
}
