/*
 * Holds a bindable collection of match achievements. It starts empty, nothing in this class fills
 * it, and assigning TrophiesCollection replaces the whole collection and raises a change for it.
 */
using System.Collections.ObjectModel;
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace RalbeVik.ViewModels;
public class MatchTrophiesViewModel : BaseViewModel
{
    private ObservableCollection<GetMatchAchievementDto> _trophiesCollection = new ObservableCollection<GetMatchAchievementDto>();
    public ObservableCollection<GetMatchAchievementDto> TrophiesCollection
    {
        get => _trophiesCollection;
        set
        {
            _trophiesCollection = value;
            NotifyPropertyChanged(nameof(TrophiesCollection));
        }
    }


    public MatchTrophiesViewModel(IPlayerService playerService, INotificationService notificationService) : base(playerService, notificationService)
    {

    }
}
