/*
 * Holds the current user and a settings URL for binding, and each raises a change when assigned.
 * Nothing in this class fills them. CreateMatch forwards to the base class's CreateMatchBase.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace RalbeVik.ViewModels;

public class ProfileViewModel : BaseViewModel
{
    private CurrentUserDto _user;
    private string _settingsUrl;
    public ProfileViewModel(IPlayerService playerService, INotificationService notificationService) : base(playerService, notificationService)
    {

    }
    public CurrentUserDto User { 
        get => _user; 
        set { 
            _user = value;
            NotifyPropertyChanged(nameof(User));
        } 
    }
    public string SettingsUrl { 
        get => _settingsUrl; 
        set {
            _settingsUrl = value;
            NotifyPropertyChanged(nameof(SettingsUrl));
        } 
    }
    public void CreateMatch(CreateMatchModel createMatchModel) => CreateMatchBase(createMatchModel);
}
