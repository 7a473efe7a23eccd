/*
 * Fetches every player from the players endpoint and returns the Values of the deserialized
 * PlayerCollection wrapper.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace Norlatia.Services;
public class PlayerService : IPlayerService
{
    private readonly IHttpClient _httpClient;

    public PlayerService(IHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<IEnumerable<PlayerDto>> GetPlayers()
    {
        var players =  await _httpClient.GetAsync<PlayerCollection>($"/api/players");
        return players.Values;
    }    
}
