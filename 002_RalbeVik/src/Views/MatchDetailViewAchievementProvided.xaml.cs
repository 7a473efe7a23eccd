namespace RalbeVik.Views;

public partial class MatchDetailViewAchievementProvided : BasePage
{
    /// <summary>
    /// Konstruktor stránky
    /// </summary>
	public MatchDetailViewAchievementProvided(MatchDetailViewModel vm)
    {
        InitializeComponent();

        BindingContext = vm;

        // Hides the tab bar on this page only.
        Shell.SetTabBarIsVisible(this, false);
    }

    /// <summary>
    /// Při onAppearing u MatchDetail stránky sesynchronizuj vše s API. Zároveň potřijde i konfigurace
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        ((MatchDetailViewModel)BindingContext).OnAppearing();
    }

    public async void AchievemntLabel_Tapped(object sender,EventArgs e)
	{
		// The page is shown modally, so tapping the label closes it and returns to the page
		// underneath.
		await Navigation.PopModalAsync();
	}
}
