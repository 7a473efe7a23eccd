using Norlatia.Localization;
using RalbeVik.ViewModels;

namespace RalbeVik.Views;

[QueryProperty(nameof(MatchModel), nameof(MatchModel))]
public partial class MatchDetailView : BasePage
{
    /// <summary>
    /// Builds one set card; passed as a factory to a DataTemplate, so it runs once per realized
    /// item and bindings resolve against that item's BindingContext.
    /// </summary>
    private object LoadSetTemplate()
    {
        var setLayout = new VerticalStackLayout { Spacing = 10d };

        var titleLayout = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center };
        var setNumberLabel = new Label { FontSize = 22d };
        // Title reads as number, ". ", then the localized set word, e.g. "2. Set".
        setNumberLabel.SetBinding(Label.TextProperty, "SetNumber");
        titleLayout.Children.Add(setNumberLabel);
        titleLayout.Children.Add(new Label { Text = ". ", FontSize = 22d });
        titleLayout.Children.Add(new Label { Text = AppLocalization.Set, FontSize = 22d });
        setLayout.Children.Add(titleLayout);

        var scoreLayout = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center };
        var scoreTeamALabel = new Label { FontAttributes = FontAttributes.Bold };
        scoreTeamALabel.SetBinding(Label.TextProperty, "ScoreTeamA");
        scoreLayout.Children.Add(scoreTeamALabel);
        scoreLayout.Children.Add(new Label { Text = " : " });
        var scoreTeamBLabel = new Label { FontAttributes = FontAttributes.Bold };
        scoreTeamBLabel.SetBinding(Label.TextProperty, "ScoreTeamB");
        scoreLayout.Children.Add(scoreTeamBLabel);
        setLayout.Children.Add(scoreLayout);

        var goalsFrame = new Frame { Margin = new Thickness(5d, 5d) };
        // Page resources are checked before application resources, so a page-level "FrameShadow"
        // overrides the app-wide one; if neither exists the frame keeps its default look.
        if (Resources.TryGetValue("FrameShadow", out var frameStyle)
            || Application.Current.Resources.TryGetValue("FrameShadow", out frameStyle))
        {
            goalsFrame.Style = (Style)frameStyle;
        }

        var goalsView = new CollectionView();
        // Binds by property name against the set item; a missing "Goals" property leaves the list
        // empty rather than throwing.
        goalsView.SetBinding(ItemsView.ItemsSourceProperty, "Goals");
        goalsView.ItemTemplate = new DataTemplate(LoadGoalTemplate);
        goalsFrame.Content = goalsView;
        setLayout.Children.Add(goalsFrame);

        return setLayout;
    }
}
