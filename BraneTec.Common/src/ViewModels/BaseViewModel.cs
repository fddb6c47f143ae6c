/*
 * Base for the view models here: it raises PropertyChanged through SetProperty, resolves the
 * identity service once per instance from Splat's locator, and exposes the main display's size and
 * density from Xamarin.Essentials. The constructor copies the identity service's background and
 * text colours into backing fields, falling back to Color.Default when the service is null, so
 * subclasses start with its colours.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BraneTec.Common.core.security;
using BraneTec.Common.Services.Identity;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BraneTec.Common.ViewModels
{
    /// <summary>
    /// Property change support, the identity service, the device's screen and the application colours
    /// </summary>
    public class BaseViewModel : CryptFunctions, INotifyPropertyChanged
    {
        protected Color _mainBackgroundColor;
        protected Color _mainTextColor;
        protected Color _varTextColor;

        public BaseViewModel()
        {
            // The IdentityService initializer has already run here, since property initializers
            // run before the constructor body; the null-conditional covers a locator that returned
            // null.
            _mainBackgroundColor = IdentityService?.MainBackgroundColor ?? Color.Default;
            _mainTextColor = IdentityService?.MainTextColor ?? Color.Default;
        }

        public IIdentityService IdentityService { get; } = Locator.Current.GetService<IIdentityService>();

        public double Width => DeviceDisplay.MainDisplayInfo.Width;

        public double ScreenDensity => DeviceDisplay.MainDisplayInfo.Density;

        public Color MainBackgroundColor
        {
            get => _mainBackgroundColor;
            set => SetProperty(ref _mainBackgroundColor, value);
        }

        public Color MainTextColor
        {
            get => _mainTextColor;
            set => SetProperty(ref _mainTextColor, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one by the type's
        /// default comparer; CallerMemberName fills in the calling property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
