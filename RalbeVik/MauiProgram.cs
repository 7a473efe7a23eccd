/*
 * Configures the MAUI app with the Community Toolkit, registers the services and view models, and
 * keeps the built provider in a static property. MatchInProgressView, NotificationsView and
 * MatchTrophiesPopup fetch their view models from Services themselves rather than through
 * constructor parameters. Services must therefore be set before any of them is constructed.
 */
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Services;
using Norlatia.Services.Interfaces;
using RalbeVik.ViewModels;

namespace RalbeVik;

public static class MauiProgram
{
    /// <summary>
    /// The built provider; the pages resolve their view models and services from it.
    /// </summary>
    public static IServiceProvider Services { get; private set; }

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>().UseMauiCommunityToolkit();

        // Singletons live for the whole app, so one HTTP client and one user service, with its
        // current user, serve every page.
        builder.Services.AddSingleton<IConnectivityService, ConnectivityService>();
        builder.Services.AddSingleton<IHttpClient, DefaultHttpClient>();
        builder.Services.AddSingleton<IUserService, UserService>();
        builder.Services.AddSingleton<IScoreboardsService, ScoreboardsService>();
        // Transient services and view models are created anew on each resolve, so each page or
        // popup gets its own view-model state.
        builder.Services.AddTransient<ITeamService, TeamService>();
        builder.Services.AddTransient<IPlayerService, PlayerService>();
        builder.Services.AddTransient<IMatchesService, MatchesService>();
        builder.Services.AddTransient<INotificationService, NotificationService>();
        builder.Services.AddTransient<IStatsService, StatsService>();
        builder.Services.AddTransient<IAchievementsService, AchievementsService>();

        builder.Services.AddTransient<DashboardViewModel>();
        builder.Services.AddTransient<MatchDetailViewModel>();
        builder.Services.AddTransient<MatchInProgressViewModel>();
        builder.Services.AddTransient<MatchTrophiesViewModel>();
        builder.Services.AddTransient<NotificationsViewModel>();
        builder.Services.AddTransient<PlayMatchSelectionViewModel>();
        builder.Services.AddTransient<PlayerDetailViewModel>();
        builder.Services.AddTransient<ProfileViewModel>();
        builder.Services.AddTransient<StatViewModel>();
        builder.Services.AddTransient<TrophyDetailViewModel>();
        builder.Services.AddTransient<TrophyViewModel>();
        builder.Services.AddTransient<UnauthorizedViewModel>();

        var app = builder.Build();
        Services = app.Services;
        return app;
    }
}
