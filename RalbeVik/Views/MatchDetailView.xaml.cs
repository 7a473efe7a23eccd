/*
 * Ties the match detail page to its MatchDetailViewModel: the view model is the page's
 * BindingContext, and MatchModel reads and writes the view model's Match, so a match from the
 * navigation query or from the constructor lands on the view model. Tab taps flip three visibility
 * flags, and the rating and comment handlers hand view-model calls to Run. Push handlers reload
 * emojis or comments only when the event is for the match on screen. The Load*Template methods
 * build list items in code, and the set card nests a goals list whose rows come from
 * CreateGoalTemplate.
 */
using Norlatia.Localization;
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Models.Dto;
using RalbeVik.ViewModels;

namespace RalbeVik.Views;

[QueryProperty(nameof(MatchModel), nameof(MatchModel))]
public partial class MatchDetailView : BasePage
{
    private CollectionView CollectionViewTrophies;

    /// <summary>
    /// Opens the detail of a match from the dashboard; the page loads it whole when it appears.
    /// </summary>
    public MatchDetailView(GetMatchDto match) : this(MauiProgram.Services.GetRequiredService<MatchDetailViewModel>())
    {
        // The chained constructor has already set BindingContext, so this setter can forward the
        // match to the view model.
        MatchModel = match;
    }

    /// <summary>
    /// Reads BindingContext on every access, so it follows any later change to BindingContext.
    /// </summary>
    private MatchDetailViewModel ViewModel => (MatchDetailViewModel)BindingContext;

    /// <summary>
    /// Has no storage of its own: the query attribute and the constructor both write through to
    /// ViewModel.Match, and reads return whatever the view model holds at that moment.
    /// </summary>
    public GetMatchDto MatchModel
    {
        get => ViewModel.Match;
        set => ViewModel.Match = value;
    }

    private void ShowDetails(object sender, TappedEventArgs e) => ShowTab(details: true);
    private void ShowComments(object sender, TappedEventArgs e) => ShowTab(comments: true);
    private void ShowAchievements(object sender, TappedEventArgs e) => ShowTab(trophies: true);

    /// <summary>
    /// All three flags are assigned on every call, and each tap handler passes exactly one true, so
    /// one tab shows after a tap; a call with no arguments would hide all three.
    /// </summary>
    private void ShowTab(bool details = false, bool comments = false, bool trophies = false)
    {
        ViewModel.IsDetailsVisible = details;
        ViewModel.IsCommentsVisible = comments;
        ViewModel.IsTrophiesVisible = trophies;
    }

    private async void ThumbsUp_Clicked(object sender, EventArgs e) => await Run(() => ViewModel.GiveThumbsUp(MatchModel.Id));
    private async void ThumbsDown_Clicked(object sender, EventArgs e) => await Run(() => ViewModel.GiveThumbsDown(MatchModel.Id));

    /// <summary>
    /// The steps run in sequence inside one Run call: the text is cleared only after SendComment
    /// completes, and then the comments for the current match are fetched again.
    /// </summary>
    private async void SendComment_Clicked(object sender, EventArgs e) => await Run(async () =>
    {
        await ViewModel.SendComment();
        ViewModel.Text = "";
        await ViewModel.GetMatchComments(MatchModel.Id);
    });

    /// <summary>
    /// Events for other matches are ignored; the reload uses only matchId, so playerId, type and
    /// count do not affect what is shown.
    /// </summary>
    protected override async void HandleEmojiReceived(int matchId, int playerId, string type, int count)
    {
        if (matchId == MatchModel.Id)
        {
            await Run(() => ViewModel.GetMatchEmojies(matchId));
        }
    }

    /// <summary>
    /// Uses the same match filter as the emoji handler: a message for another match leaves the page
    /// untouched.
    /// </summary>
    protected override async void HandleMessageReceived(int matchId, int playerId, int count)
    {
        if (matchId == MatchModel.Id)
        {
            await Run(() => ViewModel.GetMatchComments(matchId));
        }
    }

    /// <summary>
    /// Unlike the emoji and message handlers, this applies whatever match the count belongs to.
    /// </summary>
    protected override void HandleNotificationsUpdated(int count)
    {
        ViewModel.NotificationsCount = count;
    }

    /// <summary>
    /// The two team lists differ only in alignment: End for team A, Start for team B.
    /// </summary>
    private object LoadTeamAPlayerTemplate() => CreateNameLabel("DisplayName", TextAlignment.End);
    private object LoadTeamBPlayerTemplate() => CreateNameLabel("DisplayName", TextAlignment.Start);

    /// <summary>
    /// Labels are plain unless bold is passed; the path is resolved against each item's
    /// BindingContext.
    /// </summary>
    private static Label CreateNameLabel(string path, TextAlignment alignment, bool bold = false)
    {
        var label = new Label { HorizontalTextAlignment = alignment, FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None };
        label.SetBinding(Label.TextProperty, path);
        return label;
    }

    /// <summary>
    /// A set chip of the match header: the set's score.
    /// </summary>
    private object LoadSetTemplate()
    {
        var label = new Label { Margin = new Thickness(4, 0) };
        // Combines both scores in one label; for example, ScoreTeamA 11 and ScoreTeamB 9 show as
        // "11:9".
        label.SetBinding(Label.TextProperty, new MultiBinding
        {
            Bindings = { new Binding("ScoreTeamA"), new Binding("ScoreTeamB") },
            StringFormat = "{0}:{1}"
        });
        return label;
    }

    /// <summary>
    /// The author's name is bold, with the comment text in a second line beneath it.
    /// </summary>
    private object LoadCommentTemplate()
    {
        var stack = new VerticalStackLayout { Padding = new Thickness(5) };
        stack.Children.Add(CreateNameLabel("PlayerDisplayName", TextAlignment.Start, bold: true));
        stack.Children.Add(CreateNameLabel("Text", TextAlignment.Start));
        return stack;
    }

    /// <summary>
    /// Stacks the bold player name over the trophy name and its description, in that order.
    /// </summary>
    private object LoadTrophyTemplate()
    {
        var stack = new VerticalStackLayout { Padding = new Thickness(5) };
        stack.Children.Add(CreateNameLabel("PlayerDisplayName", TextAlignment.Start, bold: true));
        stack.Children.Add(CreateNameLabel("Name", TextAlignment.Start));
        stack.Children.Add(CreateNameLabel("Description", TextAlignment.Start));
        return stack;
    }

    /// <summary>
    /// Builds one set card; passed as a factory to a DataTemplate, so it runs once per realized
    /// item and bindings resolve against that item's BindingContext.
    /// </summary>
    private object LoadSetDetailTemplate()
    {
        var setLayout = new VerticalStackLayout { Spacing = 10d };

        var titleLayout = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center };
        var setNumberLabel = new Label { FontSize = 22d };
        // Title reads as number, ". ", then the localized set word, e.g. "2. Set".
        setNumberLabel.SetBinding(Label.TextProperty, "SetNumber");
        titleLayout.Children.Add(setNumberLabel);
        titleLayout.Children.Add(new Label { Text = ". ", FontSize = 22d });
        // The localized word is read once when each card is built, not bound, so it keeps the
        // value it had at that moment.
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
        // Every set card gets its own goal template from CreateGoalTemplate, built through the
        // same page resources for color.
        goalsView.ItemTemplate = CreateGoalTemplate();
        goalsFrame.Content = goalsView;
        setLayout.Children.Add(goalsFrame);

        return setLayout;
    }
}
