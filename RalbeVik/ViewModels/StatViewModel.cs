/*
 * Holds the state of a season statistics screen: a season list, the chosen season, a season
 * summary, four scoreboards and five flags that pick which section is shown. GetSeasons loads the
 * seasons and picks CurrentSeason. Each other Get method sends CurrentSeason's Id to one service
 * call and stores the result in a property whose setter raises a change notification. Those
 * methods read CurrentSeason, so GetSeasons should run first. CreateMatch hands off to the base
 * class.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;
using System.Collections.ObjectModel;

namespace RalbeVik.ViewModels
{
    public class StatViewModel : BaseViewModel
    {
        private ObservableCollection<Season> _seasonsCollection = new();
        /// <summary>
        /// Only the summary section starts visible. The other four flags start false, and this
        /// class changes them only through their setters.
        /// </summary>
        private bool _isSummaryVisible = true;
        private bool _isOffenseVisible;
        private bool _isDefenseVisible;
        private bool _isDefenseScorerVisible;
        private bool _isEloVisible;

        /// <summary>
        /// The summary and scoreboard fields stay null until their Get method has completed.
        /// </summary>
        private MainSeasonStatsDto _mainSeasonStatsDto;
        private IEnumerable<OffenseDefenseScoreboardDto> _offenseDefenseScoreboardDto;
        private IEnumerable<OffenseDefenseScoreboardDto> _defenceReceivedScoreboardDto;
        private IEnumerable<OffenseDefenseScoreboardDto> _defenseGivenScoreboardDto;
        private IEnumerable<EloScoreboardDto> _eloScoreboardDto;

        private readonly IStatsService _statsService;
        private readonly IMatchesService _matchesService;
        private readonly IScoreboardsService _scoreboardsService;

        /// <summary>
        /// Each setter raises a change notification even when the new value equals the old one, so
        /// bindings refresh on every assignment.
        /// </summary>
        public bool IsSummaryVisible
        {
            get { return _isSummaryVisible; }
            set { _isSummaryVisible = value; NotifyPropertyChanged(); }
        }

        public bool IsOffenseVisible
        {
            get { return _isOffenseVisible; }
            set { _isOffenseVisible = value; NotifyPropertyChanged(); }
        }

        public bool IsDefenseVisible
        {
            get { return _isDefenseVisible; }
            set { _isDefenseVisible = value; NotifyPropertyChanged(); }
        }

        public bool IsDefenseScorerVisible
        {
            get { return _isDefenseScorerVisible; }
            set { _isDefenseScorerVisible = value; NotifyPropertyChanged(); }
        }

        public bool IsEloVisible
        {
            get { return _isEloVisible; }
            set { _isEloVisible = value; NotifyPropertyChanged(); }
        }

        public ObservableCollection<Season> Seasons
        {
            get { return _seasonsCollection; }
            set { _seasonsCollection = value; NotifyPropertyChanged(); }
        }

        public IEnumerable<OffenseDefenseScoreboardDto> OffenseDefenseScoreboard
        {
            get { return _offenseDefenseScoreboardDto; }
            set { _offenseDefenseScoreboardDto = value; NotifyPropertyChanged(); }
        }

        public IEnumerable<OffenseDefenseScoreboardDto> DefenceReceivedScoreboard
        {
            get { return _defenceReceivedScoreboardDto; }
            set { _defenceReceivedScoreboardDto = value; NotifyPropertyChanged(); }
        }

        public IEnumerable<OffenseDefenseScoreboardDto> DefenceGivenScoreboard
        {
            get { return _defenseGivenScoreboardDto; }
            set { _defenseGivenScoreboardDto = value; NotifyPropertyChanged(); }
        }

        public IEnumerable<EloScoreboardDto> EloScoreboard
        {
            get { return _eloScoreboardDto; }
            set { _eloScoreboardDto = value; NotifyPropertyChanged(); }
        }

        public MainSeasonStatsDto MainSeasonStats
        {
            get { return _mainSeasonStatsDto; }
            set { _mainSeasonStatsDto = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// playerService and notificationService go only to the base class; the other three
        /// services are kept for the Get methods.
        /// </summary>
        public StatViewModel(IStatsService statsService,
                             IMatchesService matchesService,
                             IPlayerService playerService,
                             IScoreboardsService scoreboardsService,
                             INotificationService notificationService) : base(playerService, notificationService)
        {
            _statsService = statsService;
            _matchesService = matchesService;
            _scoreboardsService = scoreboardsService;
        }

        public async Task GetSeasons()
        {
            var seasonCollection = await _matchesService.GetSeasons();
            // A new collection is assigned instead of refilling the old one, so the setter
            // notifies bindings about the whole list at once.
            this.Seasons = new ObservableCollection<Season>(seasonCollection.Values);

            // Example: the stored season has Id 3, the list holds Ids 1 and 2, and Current has Id
            // 2. Nothing matches 3, so CurrentSeason becomes seasonCollection.Current.
            var currSeason = GetStoredCurrentSeason();

            // A stored season is matched by Id so CurrentSeason is an instance from Seasons. If
            // it is missing from the list, or nothing is stored, Current comes first, then the first
            // season; an empty list gives null.
            this.CurrentSeason = currSeason != null 
                ? seasonCollection.Values.FirstOrDefault(x => x.Id == currSeason.Id) ?? seasonCollection.Current ?? seasonCollection.Values.FirstOrDefault()
                : seasonCollection.Current ?? seasonCollection.Values.FirstOrDefault();
        }

        public async Task GetMainSeasonStats()
        {
            // If CurrentSeason is null, the null-conditional passes a null Id to the service
            // instead of throwing.
            var mainSeasonStats = await _statsService.GetMainSeasonStats(this.CurrentSeason?.Id);
            this.MainSeasonStats = mainSeasonStats;
        }

        public async Task GetOffenseScoreboard()
        {
            // Each scoreboard method overwrites its property with the service result, replacing
            // any earlier result for another season.
            var offenseDefenseScoreboard = await _scoreboardsService.GetOffenseScoreboardAsync(this.CurrentSeason?.Id);
            this.OffenseDefenseScoreboard = offenseDefenseScoreboard;
        }

        public async Task GetDefenseReceivedScoreboard()
        {
            // DefenceReceivedScoreboard comes from GetDefenseScoreboardAsync, and
            // DefenceGivenScoreboard from GetDefenseGivenScoreboardAsync. Both use the same DTO
            // type.
            var defenceReceivedScoreboardDto = await _scoreboardsService.GetDefenseScoreboardAsync(this.CurrentSeason?.Id);
            this.DefenceReceivedScoreboard = defenceReceivedScoreboardDto;
        }

        public async Task GetDefenseGivenScoreboard()
        {
            var defenseGivenScoreboardDto = await _scoreboardsService.GetDefenseGivenScoreboardAsync(this.CurrentSeason?.Id);
            this.DefenceGivenScoreboard = defenseGivenScoreboardDto;
        }

        public async Task GetEloScoreboard()
        {
            var eloScoreboardDto =  await _scoreboardsService.GetEloScoreboardAsync(this.CurrentSeason?.Id);
            this.EloScoreboard = eloScoreboardDto;
        }

        /// <summary>
        /// Passes the model unchanged to the base class's CreateMatchBase.
        /// </summary>
        public void CreateMatch(CreateMatchModel createMatchModel)
        {
            CreateMatchBase(createMatchModel);
        }
    }
}
