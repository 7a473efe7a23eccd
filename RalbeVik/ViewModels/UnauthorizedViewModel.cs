/*
 * Holds the login form state for a user who is not signed in: server, username, password and a
 * LoginError flag. Each raises a change notification when set; the class has no logic of its own.
 */
using Norlatia.Services.Interfaces;

namespace RalbeVik.ViewModels;

public class UnauthorizedViewModel : BaseViewModel
{
    /// <summary>
    /// null! only silences nullable warnings; these strings stay null until first set.
    /// </summary>
    private string _server = null!;
    private bool _loginError;
    private string _username = null!;
    private string _password = null!;

    public string Server
    {
        get { return _server; }
        set { _server = value; NotifyPropertyChanged(); }
    }

    public bool LoginError
    {
        get { return _loginError; }
        set { _loginError = value; NotifyPropertyChanged(); }
    }

    public string Username
    {
        get { return _username; }
        set { _username = value; NotifyPropertyChanged(); }
    }

    public string Password
    {
        get { return _password; }
        set { _password = value; NotifyPropertyChanged(); }
    }

    public UnauthorizedViewModel(IPlayerService playerService, INotificationService notificationService) : base(playerService, notificationService)
    {
    }

}
