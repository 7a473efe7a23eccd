/*
 * Shows a message in one of two ways. When error is false it uses a plain long toast in 13-point
 * text. Otherwise it uses a three-second snackbar with an "OK" action, black text on a light
 * colored background, rounded corners and a 14-point system font.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace Norlatia.Services;
public static class ToastService
{
    public static async Task ShowAlert(string message, bool error = true)
    {
        var cancellationTokenSource = new CancellationTokenSource();

        if (!error)
        {
            var toast = Toast.Make(message, ToastDuration.Long, textSize: 13);
            await toast.Show(cancellationTokenSource.Token);
        }
        else
        {
            var snackbarOptions = new SnackbarOptions
            {
                BackgroundColor = error ? Color.FromArgb("fae3e3") : Color.FromArgb("e3faef"),
                TextColor = Colors.Black,
                CornerRadius = new CornerRadius(5),
                Font = Microsoft.Maui.Font.SystemFontOfSize(14)
            };

            // The null argument gives the "OK" action no callback, so tapping it only dismisses
            // the snackbar.
            var snackbar = Snackbar.Make(message, null, "OK", TimeSpan.FromSeconds(3), snackbarOptions);
            await snackbar.Show(cancellationTokenSource.Token);
        }

    }

}
