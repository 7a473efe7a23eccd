using System.Threading.Channels;
using CommunityToolkit.Maui.Core.Extensions;
using Norlatia.Localization;
using Norlatia.Models;
using Norlatia.Services;
using RalbeVik.Models;
using RalbeVik.Controls;
using PopupService = RalbeVik.Services.PopupService;

namespace RalbeVik.Views;

public partial class DashboardView : BasePage
{
    public Color underlineState;
    
    public DashboardView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// async void because the override must keep its void signature; an exception thrown by
    /// CheckNotifications is not caught here.
    /// </summary>
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        await CheckNotifications();
    }

    private async Task CheckNotifications()
    {
        IEnumerable<FirestoreDocument<string>> notifications = await FirestoreNotifications.Get();
    }
    

    private async void DashboardClicked(object sender, TappedEventArgs e)
    {
        await AnimationService.AnimateBackgroundColor(DashboardUnderline, (Color) App.Current.Resources["Primary"]);
        await Shell.Current.Navigation.PushAsync(DependencyService.Get<DashboardView>());
    }
    
    private async void StatsClicked(object sender, TappedEventArgs e)
    {
        await AnimationService.AnimateBackgroundColor(DashboardUnderline, (Color) App.Current.Resources["Secondary"]);
        await Shell.Current.Navigation.PushAsync(DependencyService.Get<StatsView>());
    }

    private async void AddMatchClicked(object sender, TappedEventArgs e)
    {
        // The add-match button is a Border, which is why the sender is cast to Border.
        await AnimationService.BounceScale((Border) sender);
        await Shell.Current.Navigation.PushAsync(DependencyService.Get<NewMatchView>());
    }

    private async void TrophiesClicked(object sender, TappedEventArgs e)
    {
        await AnimationService.AnimateBackgroundColor(DashboardUnderline, (Color) App.Current.Resources["Secondary"]);
    } 
    
    private async void NotificationsClicked(object sender, TappedEventArgs e)
    {
        await AnimationService.BounceScale((View) sender);
        await Shell.Current.Navigation.PushAsync(DependencyService.Get<NotificationView>());
    }

    /// <summary>
    /// The season Picker has SelectedItem bound to CurrentSeason, so this handler runs after the
    /// binding has stored the new season and the reload reads the chosen one.
    /// </summary>
    private void Season_SelectedIndexChanged(object sender, EventArgs e)
    {
        ViewModel.ReloadData();
    }

    private async void PlayerSelected_Changed(object sender, SelectionChangedEventArgs e)
    {
        // SelectionMode is Single, so only the first item matters; the cast yields null when the
        // selection is cleared.
        Player player = e.CurrentSelection.FirstOrDefault() as Player;
        if(player is null)
            return;
        await Shell.Current.Navigation.PushAsync(new PlayerView(DependencyService.Get<IPlayersService>(), player));
    }

    #region CollectionView

    /// <summary>
    /// Raised by the matches CollectionView when two or fewer items remain below the visible ones
    /// (RemainingItemsThreshold="2"), so the next page is requested before the user reaches the
    /// end.
    /// </summary>
    private async void CollectionViewMatches_LoadMore(object sender, EventArgs e)
    {
        await DashboardViewModel.LoadMoreMatches();
    }

    #endregion
}
