/*
 * Shows one player's achievements for a season. CurrentSeason and PlayerName are set from outside.
 * GetAchievements(playerId) then loads the achievements grouped by key and flattens them into
 * AchievementsCollection.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;
using System.Collections.ObjectModel;

namespace RalbeVik.ViewModels
{
    public class TrophyDetailViewModel : BaseViewModel
    {
        private ObservableCollection<PlayerAchievementModel> _achievementsCollection = new();
        /// <summary>
        /// Starts as a new Season, so GetAchievements can read CurrentSeason.Id before any season
        /// is assigned. Assigning null later would make that read throw.
        /// </summary>
        private Season _currentSeason = new();
        private string _playerName = "";

        private readonly IAchievementsService _achievementsService;

        public ObservableCollection<PlayerAchievementModel> AchievementsCollection
        {
            get { return _achievementsCollection; }
            set { _achievementsCollection = value; NotifyPropertyChanged(); }
        }

        public Season CurrentSeason
        {
            get { return _currentSeason; }
            set { _currentSeason = value; NotifyPropertyChanged(); }
        }

        public string PlayerName
        {
            get { return _playerName; }
            set { _playerName = value; NotifyPropertyChanged(); }
        }


        public TrophyDetailViewModel(IAchievementsService achievementsService, IPlayerService playerService, INotificationService notificationService) : base(playerService, notificationService)
        {
            _achievementsService = achievementsService;
        }

        public async Task GetAchievements(int playerId)
        {
            var achievements = await _achievementsService.GetPlayerAchievementCollection(CurrentSeason.Id, playerId);

            // Groups are flattened in the order the result's keys enumerate, and each group's
            // items keep their list order. Items are added one by one to the existing collection,
            // and each add raises its own collection change.
            foreach(var group in achievements.Keys)
            {
                foreach(var achievement in achievements[group])
                {
                    AchievementsCollection.Add(achievement);
                }
            }
        }

        public void CreateMatch(CreateMatchModel createMatchModel)
        {
            CreateMatchBase(createMatchModel);
        }
    }
}
