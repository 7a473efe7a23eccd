// Stand-in for the Plugin.Firebase package (push messaging), which no registry here serves: the
// device's push token, made once per install and kept in the app's preferences.
namespace Plugin.Firebase.CloudMessaging;

public static class CrossFirebaseCloudMessaging
{
    public static FirebaseCloudMessaging Current { get; } = new();
}

public class FirebaseCloudMessaging
{
    public Task CheckIfValidAsync() => Task.CompletedTask;

    public Task<string> GetTokenAsync()
    {
        var token = Preferences.Default.Get("firebase_token", "");
        if (token == "")
        {
            token = Guid.NewGuid().ToString("N");
            Preferences.Default.Set("firebase_token", token);
        }
        return Task.FromResult(token);
    }
}
