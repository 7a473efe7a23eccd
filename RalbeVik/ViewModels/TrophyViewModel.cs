/*
 * Backs a trophy screen that lists achievements for a season. GetSeasons fills Seasons and sets
 * CurrentSeason from the stored choice, the server's current season or the first listed one.
 * GetAchievements then loads the achievement collection for that season's Id. GetSeasons should
 * run first, because GetAchievements reads CurrentSeason.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;
using System.Collections.ObjectModel;

namespace RalbeVik.ViewModels
{
    public class TrophyViewModel : BaseViewModel
    {
        private ObservableCollection<Season> _seasonsCollection = new();
        private ObservableCollection<AchievementCollectionItemModel> _achievementsCollection = new();
        private readonly IMatchesService _matchesService;
        private readonly IAchievementsService _achievementsService;

        public ObservableCollection<Season> Seasons
        {
            get { return _seasonsCollection; }
            set { _seasonsCollection = value; NotifyPropertyChanged(); }
        }

        public ObservableCollection<AchievementCollectionItemModel> AchievementsCollection
        {
            get { return _achievementsCollection; }
            set { _achievementsCollection = value; NotifyPropertyChanged(); }
        }


        public TrophyViewModel(IMatchesService matchesService, IAchievementsService achievementsService, IPlayerService playerService, INotificationService notificationService) : base(playerService, notificationService)
        {
            _matchesService = matchesService;
            _achievementsService = achievementsService;
        }

        /// <summary>
        /// Uses the same season resolution as the stats screen. A stored season that is no longer
        /// listed gives way to the server's current season.
        /// </summary>
        public async Task GetSeasons()
        {
            var seasonCollection = await _matchesService.GetSeasons();
            this.Seasons = new ObservableCollection<Season>(seasonCollection.Values);

            var currSeason = GetStoredCurrentSeason();

            // If the list is empty and Current is null, CurrentSeason becomes null, and
            // GetAchievements then passes a null Id.
            this.CurrentSeason = currSeason != null
                ? seasonCollection.Values.FirstOrDefault(x => x.Id == currSeason.Id) ?? seasonCollection.Current ?? seasonCollection.Values.FirstOrDefault()
                : seasonCollection.Current ?? seasonCollection.Values.FirstOrDefault();
        }

        public async Task GetAchievements()
        {
            var achievementCollection = await _achievementsService.GetAchievementCollection(CurrentSeason?.Id);
            // The result replaces AchievementsCollection with a new collection, so items from
            // another season are dropped and bindings are notified once through the setter.
            AchievementsCollection = new ObservableCollection<AchievementCollectionItemModel>(achievementCollection);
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
