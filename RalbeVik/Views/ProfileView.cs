/*
 * Builds a page showing the current user's display name and e-mail and the server's account
 * settings address. It reads them once, at construction, from the service container and the saved
 * preferences. Each time the page appears it refreshes the notification count and ignores any
 * failure of that request.
 */
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Services.Interfaces;
using RalbeVik.ViewModels;

namespace RalbeVik.Views;

/// <summary>
/// The signed-in player and the address of the account settings on the server.
/// </summary>
public class ProfileView : BasePage
{
    private readonly ProfileViewModel _viewModel;

    public ProfileView()
    {
        Title = "Profile";
        _viewModel = MauiProgram.Services.GetRequiredService<ProfileViewModel>();
        _viewModel.User = MauiProgram.Services.GetRequiredService<IUserService>().CurrentUser;
        // The saved server address, or the fixed default when none is saved, gets the settings
        // path appended. The value is read only here, so a later change of server shows only on a
        // newly built page.
        _viewModel.SettingsUrl = Preferences.Get("server", "https://dev.tablegame.example") + "/account/settings";
        BindingContext = _viewModel;
        SetContentWithMenu(new VerticalStackLayout
        {
            Padding = new Thickness(10),
            Children = { BoundLabel("User.DisplayName"), BoundLabel("User.Email"), BoundLabel("SettingsUrl") }
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            await _viewModel.GetNotificationsCount();
        }
        catch (Exception) { }
    }

    protected override void HandleNotificationsUpdated(int count) => _viewModel.NotificationsCount = count;
}
