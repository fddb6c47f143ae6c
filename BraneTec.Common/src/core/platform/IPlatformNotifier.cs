using System.Drawing;

namespace BraneTec.Common.core.platform
{
    /// <summary>
    /// Platform calls the shared code makes; each head registers its own implementation with the DependencyService
    /// </summary>
    public interface IPlatformNotifier
    {
        string GetHostToken();

        string GetGoogleToken();

        void ApplyTheme(string newTheme);

        void SetStatusBar(bool visible);

        void SetStatusBarColor(Color color);

        void SetNavigationBarColor(Color background, Color foreground);

        void SetActionBar(bool visible = true);

        void SetDeviceOrientation(bool isPortrait = true);
    }
}
