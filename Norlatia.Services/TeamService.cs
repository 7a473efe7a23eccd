/*
 * Requests auto-balanced team splits for four players, and fetches the current team's settings,
 * which UserService caches after login.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace Norlatia.Services;
public class TeamService : ITeamService
{
    private readonly IHttpClient _httpClient;

    public TeamService(IHttpClient httpClient)
    { 
        _httpClient = httpClient;
    }

    public async Task<TeamBalanceCollectionDto> GetTeams(List<PlayerDto> playerDtos)
    {
        // Only the first four players are sent as p1 to p4, so the list must hold at least four.
        // Fewer throws ArgumentOutOfRangeException before any request is made.
        return await _httpClient.GetAsync<TeamBalanceCollectionDto>("/api/teams/autobalance?p1=" + playerDtos[0].Id + "&p2=" + playerDtos[1].Id + "&p3=" + playerDtos[2].Id + "&p4=" + playerDtos[3].Id);
    }

    public async Task<TeamSettings> GetTeamSettings()
    {
        return await _httpClient.GetAsync<TeamSettings>("/api/teams/current/settings");
    }
}
