using RalbeVik.ViewModels;

namespace RalbeVik.Views;

[QueryProperty(nameof(MatchModel), nameof(MatchModel))]
public partial class MatchDetailView : BasePage
{
    /// <summary>
    /// Při onAppearing u MatchDetail stránky sesynchronizuj vše s API. Zároveň potřijde i konfigurace
    /// </summary>
    protected override void OnAppearing()
    {
        // Base call runs first, then the view model reloads the match each time the page
        // reappears.
        base.OnAppearing();

        ViewModel.OnAppearing();
    }
}
