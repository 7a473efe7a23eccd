// Stand-in for the phone: no device, no MAUI platform and no screen exist here. It installs what
// a phone's platform gives a MAUI app (Platform.cs), boots MauiProgram.CreateMauiApp(), and shows
// the current page as numbered text, reading commands from standard input:
//   tap N | type N TEXT | pick N I | select N I | more N | back | wait S | quit
// A question (sign-in, alert) takes the next input line as its answer.
// Usage: dotnet run --project stubs/Host -- --server http://127.0.0.1:5080 --data DIR
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using RalbeVik;

string Arg(string name, string fallback) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;
var server = Arg("--server", "http://127.0.0.1:5080").TrimEnd('/');
var data = Arg("--data", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".norlatia"));
Directory.CreateDirectory(data);

var ui = new UiThread();
var lines = new BlockingCollection<string>();
TaskCompletionSource<string>? question = null;
new Thread(() => { string? line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();

Task<string> Ask(string prompt)
{
    Console.WriteLine($"? {prompt}");
    question = new TaskCompletionSource<string>();
    return question.Task;
}

var preferences = new FileStore(Path.Combine(data, "preferences.json"));
preferences.Set("server", server);
preferences.Set("hub", server + "/signalr/notifications");
Device.Install(typeof(Preferences), preferences);
Device.Install(typeof(SecureStorage), new FileStore(Path.Combine(data, "secure.json")));
Device.Install(typeof(WebAuthenticator), new Browser(Ask));
Device.Install(typeof(DeviceInfo), new Device());
Device.Install(typeof(Connectivity), new Device());
Device.Install(typeof(AppInfo), new Device());
DispatcherProvider.SetCurrent(ui);
#pragma warning disable CS0612
DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new Device.FontSizes());
#pragma warning restore CS0612

// The page is shown once the UI thread has been idle for a while and no HTTP request is under way.
long requests = 0;
var lastRequest = DateTime.UtcNow;
var meter = new System.Diagnostics.Metrics.MeterListener
{
    InstrumentPublished = (instrument, listener) => { if (instrument.Name == "http.client.active_requests") listener.EnableMeasurementEvents(instrument); },
};
meter.SetMeasurementEventCallback<long>((_, change, _, _) => { Interlocked.Add(ref requests, change); lastRequest = DateTime.UtcNow; });
meter.Start();

Window? window = null;
object? alerts = null;
ui.Dispatch(() =>
{
    var app = MauiProgram.CreateMauiApp();
    var services = new ServiceCollection();
    // Answers a page's DisplayAlert from the console instead of buttons. The accept choice wins
    // when the answer matches its text, ignoring case, or is y or yes; any other answer counts as
    // cancel.
    services.AddKeyedSingleton<Func<Page, Microsoft.Maui.Controls.Internals.AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (_, _) => async (page, alert) =>
    {
        var answer = await Ask($"{alert.Title} {alert.Message} [{alert.Accept}/{alert.Cancel}]");
        return string.Equals(answer.Trim(), alert.Accept, StringComparison.OrdinalIgnoreCase) || answer.Trim().ToLowerInvariant() is "y" or "yes";
    });
    var context = new MauiContext(services.BuildServiceProvider());
    var application = (Application)app.Services.GetRequiredService<IApplication>();
    window = (Window)((IApplication)application).CreateWindow(new ActivationState(context));
    // The handlers carry only the MauiContext, and their platform object is a bare object, so no
    // native window or view is drawn.
    window.Handler = new WindowHandler(context);
    alerts = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(window)!;
    ((IWindow)window).Created();
    ((IWindow)window).Activated();
});
var worker = new Thread(Drive) { IsBackground = true };
worker.Start();
ui.Run();

void Settle()
{
    // Unlike a screen, which redraws on every change, the page is printed only once the queue is
    // empty and no request is active. At least 400 ms must also have passed since the later of the
    // last UI work and the last request change; this is checked every 100 ms.
    do Thread.Sleep(100); while (ui.Pending > 0 || Interlocked.Read(ref requests) > 0 || DateTime.UtcNow - (ui.LastWork > lastRequest ? ui.LastWork : lastRequest) < TimeSpan.FromMilliseconds(400));
}

void Drive()
{
    var actions = new List<(Element Element, object? Item)>();
    while (true)
    {
        Settle();
        if (question == null)
        {
            actions = ui.Invoke(() => Render(window!));
        }
        if (!lines.TryTake(out var line, Timeout.Infinite))
        {
            break;
        }
        Console.WriteLine($"> {line}");
        if (question is { } asked)
        {
            question = null;
            ui.Dispatch(() => asked.SetResult(line));
            continue;
        }
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) continue;
        if (words[0] == "quit") break;
        if (words[0] == "wait")
        {
            Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words.ElementAtOrDefault(1) ?? "1", System.Globalization.CultureInfo.InvariantCulture)));
            continue;
        }
        try
        {
            ui.Invoke(() => { Execute(words, actions); return 0; });
        }
        catch (Exception e)
        {
            Console.WriteLine($"[error] {e.Message}");
        }
    }
    ui.Stop();
}

void Execute(string[] words, List<(Element Element, object? Item)> actions)
{
    if (words[0] == "back")
    {
        var nav = window!.Page!.Navigation;
        if (nav.ModalStack.Count > 0) nav.PopModalAsync(); else nav.PopAsync();
        return;
    }
    var (element, item) = actions[int.Parse(words[1]) - 1];
    int Index() => int.Parse(words[2]);
    switch (words[0], element)
    {
        case ("tap", ToolbarItem t): ((IMenuItemController)t).Activate(); break;
        case ("tap", Switch s): s.IsToggled = !s.IsToggled; break;
        case ("tap", IButton b): b.Clicked(); break;
        // Fires the first tap recognizer directly through its non-public SendTapped, with no
        // position source.
        case ("tap", View v): v.GestureRecognizers.OfType<TapGestureRecognizer>().First().GetType()
            .GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(v.GestureRecognizers.OfType<TapGestureRecognizer>().First(), [v, null]); break;
        case ("type", InputView i): i.Text = words.ElementAtOrDefault(2) ?? ""; break;
        case ("pick", Picker p): p.SelectedIndex = Index(); break;
        case ("select", SelectableItemsView c): c.SelectedItem = Items(c)[Index()]; break;
        // A platform raises this when scrolling nears the end of the list; here only the more
        // command does.
        case ("more", ItemsView c): c.SendRemainingItemsThresholdReached(); break;
        default: Console.WriteLine($"[error] can't {words[0]} {element.GetType().Name}"); break;
    }
}

static List<object> Items(ItemsView view) => view.ItemsSource is IEnumerable items ? items.Cast<object>().ToList() : new();

List<(Element, object?)> Render(Window window)
{
    var actions = new List<(Element, object?)>();
    var nav = window.Page!.Navigation;
    Page page = nav.ModalStack.LastOrDefault() ?? (window.Page as NavigationPage)?.CurrentPage ?? window.Page;
    // A platform gives the shown page a handler and subscribes its window to the page's alerts.
    page.Handler ??= new PageHandler(window.Handler!.MauiContext!);
    if (alerts!.GetType().GetProperty("Subscription")!.GetValue(alerts) == null)
    {
        alerts.GetType().GetMethod("Subscribe", Type.EmptyTypes)!.Invoke(alerts, null);
    }
    Console.WriteLine();
    Console.WriteLine($"=== {page.Title} ===");
    foreach (var toolbar in page.ToolbarItems)
    {
        actions.Add((toolbar, null));
        Console.WriteLine($"[{actions.Count}] toolbar {(toolbar.IconImageSource as FontImageSource)?.Glyph switch { "\uF343" => "logout", "\uF004" => "profile", "\uf005" => "sign in", var g => g }}");
    }
    // Plain texts are gathered on one line until the next numbered item or list row.
    var texts = new List<string>();
    var number = "";
    void Flush(string indent)
    {
        if (texts.Count > 0 || number != "") Console.WriteLine(indent + number + string.Join(" | ", texts));
        texts.Clear();
        number = "";
    }
    void Add(Element element, string text, string indent)
    {
        Flush(indent);
        actions.Add((element, null));
        Console.WriteLine($"{indent}[{actions.Count}] {text}");
    }
    void Walk(Element element, string indent)
    {
        if (element is VisualElement { IsVisible: false }) return;
        var tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        switch (element)
        {
            case Label label when !string.IsNullOrWhiteSpace(label.Text) || label.FormattedText != null:
                if (tappable) Add(label, $"({label.Text})", indent); else texts.Add(label.Text ?? label.FormattedText?.ToString() ?? "");
                return;
            case Image { Source: FileImageSource file }: texts.Add($"<{file.File}>"); return;
            case Image { Source: StreamImageSource }: texts.Add("<medal>"); return;
            case Image { Source: FontImageSource { Glyph: "\uF415" } }: texts.Add("(+)"); return;
            case SearchBar s: Add(s, $"search: {s.Text} ({s.Placeholder})", indent); return;
            case InputView i: Add(i, $"entry: {i.Text} ({(i as Entry)?.Placeholder ?? (i as Editor)?.Placeholder})", indent); return;
            case Button b: Add(b, $"<{b.Text}>{(b.IsEnabled ? "" : " (disabled)")}", indent); return;
            case ImageButton ib: Add(ib, $"<{(ib.Source as FontImageSource)?.Glyph switch { "\uF513" => "thumbs up", "\uF511" => "thumbs down", "\uF85E" => "detail", "\uF53A" => "trophies", "ﮩ" => "swap", var g => g }}>", indent); return;
            case Switch s: Add(s, $"switch {(s.IsToggled ? "on" : "off")}", indent); return;
            case Picker p: Add(p, $"picker {p.Title}: {p.SelectedItem?.GetType().GetProperty("Name")?.GetValue(p.SelectedItem) ?? p.SelectedItem}", indent); return;
            case ItemsView list:
                Add(list, "list", indent);
                var template = list.ItemTemplate;
                var rows = Items(list);
                for (int i = 0; i < rows.Count && template != null; i++)
                {
                    // Each row is built from its template, or from the one its selector picks, on
                    // every render. A platform CollectionView instead creates and reuses row views
                    // as they scroll into sight.
                    var content = (View)(template is DataTemplateSelector selector ? selector.SelectTemplate(rows[i], list) : template).CreateContent();
                    content.BindingContext = rows[i];
                    content.Parent = list;
                    Flush(indent + "  ");
                    if (list is SelectableItemsView { SelectionMode: not SelectionMode.None }) number = $"#{i} ";
                    Walk(content, indent + "  ");
                    Flush(indent + "  ");
                }
                return;
        }
        if (tappable && element is View tapView)
        {
            // A tappable view is numbered on the line of the texts it holds.
            Flush(indent);
            actions.Add((tapView, null));
            // A coloured background marks a selected row.
            number = $"[{actions.Count}]{(tapView.BackgroundColor is { Alpha: > 0 } ? "*" : "")} ";
        }
        foreach (var child in ((IElementController)element).LogicalChildren)
        {
            Walk(child, indent + (tappable ? "  " : ""));
        }
    }
    Walk(page, "");
    Flush("");
    return actions;
}

/// <summary>The window's handler: it carries the MauiContext in which alerts are answered.</summary>
class WindowHandler : Microsoft.Maui.Handlers.ElementHandler<IWindow, object>
{
    public WindowHandler(IMauiContext context) : base(new PropertyMapper<IWindow, WindowHandler>()) => SetMauiContext(context);
    protected override object CreatePlatformElement() => new();
}

class PageHandler : Microsoft.Maui.Handlers.ViewHandler<IView, object>
{
    public PageHandler(IMauiContext context) : base(new PropertyMapper<IView, PageHandler>()) => SetMauiContext(context);
    protected override object CreatePlatformView() => new();
}
