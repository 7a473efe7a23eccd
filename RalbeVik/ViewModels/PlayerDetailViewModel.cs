/*
 * Shows one player's statistics: GetUserStats asks the stats service for the given player id and
 * assigns the result to PlayerStats, which raises a change. CreateMatch forwards to the base
 * class's CreateMatchBase.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace RalbeVik.ViewModels;
public class PlayerDetailViewModel : BaseViewModel
{
    private readonly IStatsService _statsService;
    private PlayerStats _playerStats;
    public PlayerStats PlayerStats
    {
        get => _playerStats;
        set
        {
            _playerStats = value;
            NotifyPropertyChanged(nameof(PlayerStats));
        }
    }
    public PlayerDetailViewModel(IPlayerService playerService, IStatsService statsService, INotificationService notificationService) : base(playerService, notificationService)
    {
        _statsService = statsService;
    }

    public void CreateMatch(CreateMatchModel createMatchModel) => CreateMatchBase(createMatchModel);

    public async Task GetUserStats(int playerId)
    {
        PlayerStats = await _statsService.GetPlayerStats(playerId);
    }
}
