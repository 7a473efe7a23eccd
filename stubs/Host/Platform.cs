// The phone's part of the host (see Program.cs): the platform services that MAUI's net10.0
// assemblies leave unimplemented, file-backed under --data, and one UI thread with timers.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Dispatching;

/// <summary>Key-value files under the data folder, for preferences and secure storage.</summary>
class FileStore(string file) : IPreferences, ISecureStorage
{
    /// <summary>
    /// Values are stored as invariant-culture strings in a plain JSON file, unlike platform secure
    /// storage, which encrypts them. sharedName is ignored, whereas MAUI's Preferences keep each
    /// shared name in a separate store.
    /// </summary>
    private readonly Dictionary<string, string> _values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))! : new();

    private void Save() => File.WriteAllText(file, JsonSerializer.Serialize(_values));
    public bool ContainsKey(string key, string? sharedName = null) => _values.ContainsKey(key);
    public void Remove(string key, string? sharedName = null) { _values.Remove(key); Save(); }
    public void Clear(string? sharedName = null) { _values.Clear(); Save(); }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        if (value == null) _values.Remove(key); else _values[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!;
        Save();
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        _values.TryGetValue(key, out var v) ? (T)Convert.ChangeType(v, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture) : defaultValue;

    public Task<string?> GetAsync(string key) => Task.FromResult(_values.TryGetValue(key, out var v) ? v : null);
    public Task SetAsync(string key, string value) { Set(key, value); return Task.CompletedTask; }
    bool ISecureStorage.Remove(string key) { var had = _values.Remove(key); Save(); return had; }
    public void RemoveAll() => Clear();
}

/// <summary>The browser: asks whom to sign in as and follows the sign-in page to its callback.</summary>
class Browser(Func<string, Task<string>> ask) : IWebAuthenticator
{
    public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options) => AuthenticateAsync(options, CancellationToken.None);

    /// <summary>
    /// Unlike MAUI's authenticator, which opens the system browser and waits for the callback, this
    /// asks for a player on the console. It then requests the sign-in URL itself without following
    /// redirects and takes the redirect's Location as the callback.
    /// </summary>
    public async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options, CancellationToken token)
    {
        // A blank answer gives the same TaskCanceledException that MAUI's authenticator throws
        // when the user closes the browser.
        var player = (await ask("Sign in as (e-mail, empty closes the browser):")).Trim();
        if (player == "")
        {
            throw new TaskCanceledException("The browser was closed");
        }
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var response = await http.GetAsync(options.Url + "&player=" + Uri.EscapeDataString(player), token);
        var location = response.Headers.Location;
        if (location == null || !location.ToString().StartsWith(options.CallbackUrl.ToString()))
        {
            throw new InvalidOperationException($"Sign-in refused: {(int)response.StatusCode}");
        }
        return new WebAuthenticatorResult(location);
    }
}

/// <summary>
/// Every property has a fixed value. ConnectivityChanged never fires and ShowSettingsUI does
/// nothing, unlike the platform, which opens the app's settings.
/// </summary>
class Device : IDeviceInfo, IConnectivity, IAppInfo
{
    public string Model => "Console";
    public string Manufacturer => "Norlatia";
    public string Name => Environment.MachineName;
    public string VersionString => "1.0";
    public Version Version => new(1, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
    public string PackageName => "norlatia.ralbevik";
    string IAppInfo.Name => "Norlatia";
    public string BuildString => "1";
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    [Obsolete]
    public class FontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 20, NamedSize.Header => 18, NamedSize.Title => 24, _ => 14,
        };
    }

    /// <summary>Sets a MAUI Essentials default that only a platform would give.</summary>
    public static void Install(Type api, object implementation) =>
        api.GetMethods(BindingFlags.Static | BindingFlags.NonPublic).First(m => m.Name is "SetDefault" or "SetCurrent").Invoke(null, [implementation]);
}

/// <summary>The single UI thread: a queue of work, its synchronization context and timers.</summary>
class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private Thread? _thread;
    public DateTime LastWork { get; private set; } = DateTime.UtcNow;
    public int Pending => _queue.Count;

    public void Run()
    {
        _thread = Thread.CurrentThread;
        SetSynchronizationContext(this);
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                Console.WriteLine($"[error] {e.GetType().Name}: {e.Message}");
            }
            LastWork = DateTime.UtcNow;
        }
    }

    public void Stop() => _queue.CompleteAdding();
    /// <summary>Work posted after Stop is dropped.</summary>
    public override void Post(SendOrPostCallback d, object? state)
    {
        LastWork = DateTime.UtcNow;
        try { _queue.Add(() => d(state)); } catch (InvalidOperationException) when (_queue.IsAddingCompleted) { }
    }
    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => { d(state); return 0; });

    public T Invoke<T>(Func<T> work)
    {
        if (IsDispatchRequired == false) return work();
        var done = new TaskCompletionSource<T>();
        Post(_ => { try { done.SetResult(work()); } catch (Exception e) { done.SetException(e); } }, null);
        return done.Task.GetAwaiter().GetResult();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;
    public bool Dispatch(Action action) { Post(_ => action(), null); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => Dispatch(action)); return true; }
    public IDispatcherTimer CreateTimer() => new Timer(this);
    public IDispatcher? GetForCurrentThread() => this;

    class Timer(UiThread ui) : IDispatcherTimer
    {
        private System.Threading.Timer? _timer;
        public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(1);
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;
        public void Start() => _timer ??= new System.Threading.Timer(_ => ui.Dispatch(() => { if (!IsRepeating) Stop(); Tick?.Invoke(this, EventArgs.Empty); }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        public void Stop() { _timer?.Dispose(); _timer = null; }
    }
}
