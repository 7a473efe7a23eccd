/*
 * Builds the application's resources in code, as named colours and styles that the pages and
 * colour converters look up by key. It then opens on the start view inside a NavigationPage.
 */
using RalbeVik.Views;

namespace RalbeVik;

/// <summary>
/// The colours and styles that the pages look up, and the start page.
/// </summary>
public class App : Application
{
    public App()
    {
        // Kept in locals so that the Tabs and active-menu styles use the same Primary colour, and
        // the inactive menu text uses the same DefaultText colour.
        var primary = Color.FromArgb("#1E88E5");
        var defaultText = Color.FromArgb("#212121");
        // There is no "Transparent" key, so converters that ask for it fall back to
        // Colors.Transparent.
        Resources = new ResourceDictionary
        {
            ["Primary"] = primary,
            ["Secondary"] = Color.FromArgb("#43A047"),
            ["DefaultText"] = defaultText,
            ["White"] = Colors.White,
            ["Gray100"] = Color.FromArgb("#F5F5F5"),
            ["Gray200"] = Color.FromArgb("#EEEEEE"),
            ["Gray500"] = Color.FromArgb("#9E9E9E"),
            ["Error"] = Color.FromArgb("#E53935"),
            ["FrameShadow"] = new Style(typeof(Frame)) { Setters = { new Setter { Property = Frame.HasShadowProperty, Value = true } } },
            ["GridMenu"] = new Style(typeof(Grid)) { Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#F5F5F5") } } },
            ["GridMenuTextActiveColor"] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.TextColorProperty, Value = primary } } },
            ["GridMenuTextInactiveColor"] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.TextColorProperty, Value = defaultText } } },
            ["Tabs"] = new Style(typeof(Border)) { Setters = { new Setter { Property = Border.StrokeProperty, Value = primary } } },
        };
        // A NavigationPage root gives pages the navigation stack that Navigation.PopAsync works
        // on.
        MainPage = new NavigationPage(new AppStartView());
    }
}
