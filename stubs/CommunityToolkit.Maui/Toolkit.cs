// Stand-in for the CommunityToolkit.Maui package, which no registry here serves: only the members
// that the app and its services call. A popup is shown as a modal page; toasts and snackbars
// write their message as a line on the console, which is this project's screen (stubs/Host).
using System.Globalization;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Registers nothing here, unlike the toolkit, which sets up its handlers and services.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public class PopupClosedEventArgs : EventArgs
    {
        public PopupClosedEventArgs(object? result) => Result = result;
        public object? Result { get; }
    }

    public class SnackbarOptions
    {
        public Color BackgroundColor { get; set; } = Colors.LightGray;
        public Color TextColor { get; set; } = Colors.Black;
        public CornerRadius CornerRadius { get; set; }
        public Microsoft.Maui.Font Font { get; set; }
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        private Page? _owner;

        public Color Color { get; set; } = Colors.White;
        /// <summary>
        /// Unused here: no outside tap closes the popup, unlike the toolkit.
        /// </summary>
        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;
        public event EventHandler<PopupClosedEventArgs>? Closed;

        internal void Show(Page owner)
        {
            _owner = owner;
            owner.Navigation.PushModalAsync(new ContentPage { Content = this, BackgroundColor = Color }, false);
        }

        public void Close(object? result = null)
        {
            if (_owner == null)
            {
                return;
            }
            var owner = _owner;
            _owner = null;
            var host = Parent as Page;
            if (host != null && owner.Navigation.ModalStack.LastOrDefault() == host)
            {
                owner.Navigation.PopModalAsync(false);
            }
            Closed?.Invoke(this, new PopupClosedEventArgs(result));
        }
    }

    public static class PopupExtensions
    {
        public static void ShowPopup(this Page page, Popup popup) => popup.Show(page);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public interface IAlert
    {
        Task Show(CancellationToken token = default);
    }

    public class Toast : IAlert
    {
        private string _text = "";

        /// <summary>
        /// Duration and text size are ignored, unlike the toolkit's toast.
        /// </summary>
        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new() { _text = message };

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"[toast] {_text}");
            return Task.CompletedTask;
        }
    }

    public class Snackbar : IAlert
    {
        private string _text = "";

        /// <summary>
        /// Every argument but the message is ignored, so the action never runs, unlike the
        /// toolkit's snackbar, whose button calls it.
        /// </summary>
        public static Snackbar Make(string message, Action? action = null, string actionButtonText = "OK", TimeSpan? duration = null, SnackbarOptions? visualOptions = null) => new() { _text = message };

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"[snackbar] {_text}");
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Converters
{
    /// <summary>True for any integer but 0.</summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is int i && i != 0;
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? 1 : 0;
    }
}
