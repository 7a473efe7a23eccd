/*
 * Start page that signs the user in when it appears. It first tries to restore a known user
 * through CheckAuthorizedUser from BasePage, which sets the shared _signed flag, and only asks the
 * user service for an interactive login if that fails. On success it applies the user's stored
 * theme and replaces the application's main page with a navigation page rooted at a new
 * DashboardView. Either way the view model's LoggedIn mirrors the outcome, and the toolbar gets a
 * single login button that repeats the login sequence on demand.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;
using RalbeVik.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace RalbeVik.Views;

public partial class AppStartView : BasePage
{
    private DashboardViewModel _viewModel;
    private readonly IUserService _userService;

    public AppStartView()
    {
        InitializeComponent();

        _viewModel = MauiProgram.Services.GetService<DashboardViewModel>();
        _userService = MauiProgram.Services.GetRequiredService<IUserService>();
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        // base.OnAppearing is async void, so the hub connection setup in BasePage continues on its
        // own and is not awaited here.
        base.OnAppearing();

        // Sets _signed from the user service's InitializeUserAsync; an exception there counts as
        // not signed in.
        await CheckAuthorizedUser();
        if (!_signed)
        {
            try
            {
                // Reached only when no user could be restored; a thrown exception, like a refusal,
                // leaves the page in place with _signed false.
                _signed = await _userService.LoginAsync();
                if (_signed)
                {
                    // The theme is applied before the dashboard replaces the main page, and only
                    // after a successful sign-in, because SetUserTheme reads CurrentUser.
                    SetUserTheme();
                    Application.Current.MainPage = new NavigationPage(new DashboardView());
                }
            }
            catch
            {
                _signed = false;
            }
        }
        else
        {
            SetUserTheme();
            Application.Current.MainPage = new NavigationPage(new DashboardView());
        }

        // Runs even after the main page has been replaced, so this page's view model and toolbar
        // still reflect the last attempt.
        _viewModel.LoggedIn = _signed;
        HandleToolbarItems();
    }

    private void SetUserTheme()
    {
        // Any theme other than Dark, including an unset one, maps to the light app theme.
        if (_userService.CurrentUser.Theme == ApplicationTheme.Dark)
        {
            Application.Current.UserAppTheme = AppTheme.Dark;
        }
        else
        {
            Application.Current.UserAppTheme = AppTheme.Light;
        }
    }

    private void HandleToolbarItems()
    {
        // Cleared first so that each appearance rebuilds one login button instead of adding
        // another.
        ToolbarItems.Clear();

        // Both branches below replace this value with a colour from the application resources.
        var tintColor = Color.FromArgb("ffffff");
        // The theme in force (the user's choice, else the system's) picks the tint.
        if (Application.Current.RequestedTheme == AppTheme.Dark)
        {
            Application.Current.Resources.TryGetValue("DefaultText", out var colorDark);
            tintColor = (Color)colorDark;
        }
        else
        {
            Application.Current.Resources.TryGetValue("White", out var colorLight);
            tintColor = (Color)colorLight;
        }

        // Font icon from the "maticons" family at size 20, tinted to match the theme in force.
        var login = new ToolbarItem()
        {
            IconImageSource = new FontImageSource()
            {
                FontFamily = "maticons",
                Glyph = "\uf005",
                Size = 20,
                Color = tintColor
            }
        };
        login.Clicked += Login_Clicked;
        ToolbarItems.Add(login);
    }

    /// <summary>
    /// Manual retry from the toolbar; as in OnAppearing, a refused or cancelled sign-in leaves
    /// the start page as it is.
    /// </summary>
    private async void Login_Clicked(object sender, EventArgs e)
    {
        try
        {
            _signed = await _userService.LoginAsync();
        }
        catch
        {
            _signed = false;
        }
        if (_signed)
        {
            SetUserTheme();
            Application.Current.MainPage = new NavigationPage(new DashboardView());
        }
    }
}
