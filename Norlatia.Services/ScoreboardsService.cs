/*
 * Loads five scoreboards for an optional season: main, defense given, defense received, elo and
 * offense. It then sets a medal image on each row from its position, the row count and the current
 * team settings. Medal images come from embedded resources and are cached in a dictionary keyed by
 * resource name, behind a lock so concurrent callers share one cache. Positions above 4 read
 * CurrentTeamSettings, which UserService fills during login or initialization, so those settings
 * must be loaded before such rows are decorated.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace Norlatia.Services;
public class ScoreboardsService : IScoreboardsService
{
    private readonly IHttpClient _httpClient;
    private readonly IUserService _userService;
    /// <summary>
    /// Filled lazily by GetMedalSource, so each medal resource is loaded at most once per service
    /// instance.
    /// </summary>
    private readonly Dictionary<string, ImageSource?> _medalImageSources = new();
    private readonly Object _locker = new object();

    public ScoreboardsService(IHttpClient httpClient, IUserService userService)
    {
        _httpClient = httpClient;
        _userService = userService;
    }

    public async Task<IEnumerable<MainScoreboardItemDto>> GetMainScoreboardAsync(int? season)
    {
        // A null season renders as an empty "season=" value.
        var sc = (await _httpClient.GetAsync<MainScoreboardItemDtoArrayResult>($"/api/scoreboards/main?season={season}"));

        var scValues = sc.Values;
        foreach (var scMainScoreboardItemDto in scValues)
        {
            // The row count is passed as maxPosition, so the last-placed row can get the
            // "champion" image.
            scMainScoreboardItemDto.MedalSource = GetMedalSource(scMainScoreboardItemDto.Position, scValues.Count);
        }

        return scValues;
    }
    public async Task<IEnumerable<OffenseDefenseScoreboardDto>> GetDefenseGivenScoreboardAsync(int? seasonId)
    {
        var sc = (await _httpClient.GetAsync<OffenseDefenseScoreboardDtoArrayResult>($"/api/scoreboards/defense-given?season={seasonId}"));

        var scValues = sc.Values;
        foreach (var scMainScoreboardItemDto in scValues)
        {
            scMainScoreboardItemDto.MedalSource = GetMedalSource(scMainScoreboardItemDto.Position, scValues.Count);
        }

        return scValues;
    }

    public async Task<IEnumerable<OffenseDefenseScoreboardDto>> GetDefenseScoreboardAsync(int? seasonId)
    {
        var sc = (await _httpClient.GetAsync<OffenseDefenseScoreboardDtoArrayResult>($"/api/scoreboards/defense-received?season={seasonId}"));

        var scValues = sc.Values;
        foreach (var scMainScoreboardItemDto in scValues)
        {
            scMainScoreboardItemDto.MedalSource = GetMedalSource(scMainScoreboardItemDto.Position, scValues.Count);
        }

        return scValues;
    }

    public async Task<IEnumerable<EloScoreboardDto>> GetEloScoreboardAsync(int? seasonId)
    {
        var sc = (await _httpClient.GetAsync<EloScoreboardDtoArrayResult>($"/api/scoreboards/elo?season={seasonId}"));

        var scValues = sc.Values;
        foreach (var scMainScoreboardItemDto in scValues)
        {
            scMainScoreboardItemDto.MedalSource = GetMedalSource(scMainScoreboardItemDto.Position, scValues.Count);
        }

        return scValues;
    }

    public async Task<IEnumerable<OffenseDefenseScoreboardDto>> GetOffenseScoreboardAsync(int? seasonId)
    {
        var sc = (await _httpClient.GetAsync<OffenseDefenseScoreboardDtoArrayResult>($"/api/scoreboards/offense?season={seasonId}"));

        var scValues = sc.Values;
        foreach (var scMainScoreboardItemDto in scValues)
        {
            scMainScoreboardItemDto.MedalSource = GetMedalSource(scMainScoreboardItemDto.Position, scValues.Count);
        }

        return scValues;
    }

    private ImageSource? GetMedalSource(int position, int maxPosition)
    {
        TeamSettings teamSettings = _userService.CurrentTeamSettings;

        // Only reached for positions other than 1 to 4, which always get the fixed medals.
        string? Others()
        {
            if (!teamSettings.ShowAditionalPositionImages)
            {
                return null;
            }
            // Checked before the settings list. With 6 rows, position 6 gets "champion" while
            // position 5 uses list entry 4. With 3 rows, position 3 is caught by the switch first
            // and gets "bronze".
            if (position == maxPosition)
            {
                return "champion";
            }
            // Entries are indexed by position-1, so position 5 needs at least 5 entries in the
            // list.
            if (teamSettings.AdditionalMedalsSettings.Count > (position - 1))
            {
                // A null entry in the settings becomes "", which gives the resource name
                // "Norlatia.Services.Resources.Medals..png".
                return teamSettings.AdditionalMedalsSettings.ElementAt(position - 1) ?? "";
            }
            return null;
        }

        string medalName = position switch
        {
            1 => "gold",
            2 => "silver",
            3 => "bronze",
            4 => "potato",
            _ => Others()
        };

        // Null means the row shows no medal, and nothing is loaded or cached.
        if (medalName == null)
        {
            return null;  
        }

        var resourceName = $"Norlatia.Services.Resources.Medals." + medalName + ".png";

        // The lock makes the check and the insert one step, so two threads cannot both load the
        // same resource.
        lock (_locker)
        {
            if (_medalImageSources.ContainsKey(resourceName))
            {
                return _medalImageSources[resourceName];
            }

            _medalImageSources[resourceName] =
                ImageSource.FromResource("Norlatia.Services.Resources.Medals." + medalName + ".png");
            return _medalImageSources[resourceName];
        }

    }
}
