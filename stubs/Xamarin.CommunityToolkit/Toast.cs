// Stand-in for Xamarin.CommunityToolkit's toast (not served by the NuGet mirror): each toast shown is recorded, with its colours and time, for the phone to print while it is visible.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public class MessageOptions
    {
        public string Message { get; set; }
        public Color Foreground { get; set; } = Color.Default;
        public Font Font { get; set; }
        public Thickness Padding { get; set; }
    }

    public class ToastOptions
    {
        public MessageOptions MessageOptions { get; set; } = new MessageOptions();
        public Thickness CornerRadius { get; set; }
        public Color BackgroundColor { get; set; } = Color.Default;
        public TimeSpan Duration { get; set; }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    /// <summary>
    /// A toast as it was shown.
    /// </summary>
    public sealed class ShownToast
    {
        internal ShownToast(ToastOptions options)
        {
            Message = options.MessageOptions?.Message;
            Foreground = options.MessageOptions?.Foreground ?? Color.Default;
            BackgroundColor = options.BackgroundColor;
            Duration = options.Duration;
        }

        public string Message { get; }
        public Color Foreground { get; }
        public Color BackgroundColor { get; }
        public DateTime ShownAt { get; } = DateTime.UtcNow;
        public TimeSpan Duration { get; }
        public bool IsVisible => DateTime.UtcNow < ShownAt + Duration;
    }

    public static class ToastExtensions
    {
        private static readonly List<ShownToast> Toasts = new List<ShownToast>();

        /// <summary>
        /// Stand-in only: every toast shown, oldest first.
        /// </summary>
        public static IReadOnlyList<ShownToast> Shown
        {
            get { lock (Toasts) return Toasts.ToArray(); }
        }

        /// <summary>
        /// Stand-in only: the toasts on screen now.
        /// </summary>
        public static IReadOnlyList<ShownToast> Visible => Shown.Where(toast => toast.IsVisible).ToArray();

        /// <summary>
        /// Shows the toast over the element; completes when it disappears after its duration.
        /// </summary>
        public static Task DisplayToastAsync(this VisualElement element, ToastOptions options)
        {
            var toast = new ShownToast(options);
            lock (Toasts) Toasts.Add(toast);
            return Task.Delay(toast.Duration);
        }
    }
}
