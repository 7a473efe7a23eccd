/*
 * Retrieves season-wide stats for an optional season and per-player stats by id, returning the
 * DTOs that IHttpClient deserializes.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace Norlatia.Services;
public class StatsService : IStatsService
{
    private readonly IHttpClient _httpClient;

    public StatsService(IHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<MainSeasonStatsDto> GetMainSeasonStats(int? seasonId)
    {
        // A null seasonId renders as an empty "season=" value.
        return await _httpClient.GetAsync<MainSeasonStatsDto>($"/api/stats/seasons/main?season={seasonId}");
    }

    public async Task<PlayerStats> GetPlayerStats(int playerId)
    {
        return await _httpClient.GetAsync<PlayerStats>($"/api/stats/players/{playerId}");
    }
}
