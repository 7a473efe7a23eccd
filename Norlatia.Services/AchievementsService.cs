using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace Norlatia.Services;
/// <summary>
/// Trophy endpoints. A null seasonId sends an empty "season=" value.
/// </summary>
public class AchievementsService : IAchievementsService
{
    private readonly IHttpClient _httpClient;

    public AchievementsService(IHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<IEnumerable<AchievementCollectionItemModel>> GetAchievementCollection(int? seasonId)
    {
        return await _httpClient.GetAsync<List<AchievementCollectionItemModel>>($"/api/achievements?season={seasonId}");
    }

    /// <summary>
    /// The player's achievements of the season, grouped by the server.
    /// </summary>
    public async Task<Dictionary<string, List<PlayerAchievementModel>>> GetPlayerAchievementCollection(int seasonId, int playerId)
    {
        return await _httpClient.GetAsync<Dictionary<string, List<PlayerAchievementModel>>>($"/api/achievements/players/{playerId}?season={seasonId}");
    }
}
