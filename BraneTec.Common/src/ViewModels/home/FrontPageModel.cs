/*
 * Holds the state of a four-tab front page: which tab is selected, the colour of each tab header,
 * and the unread-events badge. Setting SelectedIndex or either colour re-announces Color0 to
 * Color3, which are computed from the selection rather than stored, and SelectedIndex also raises
 * SelectedTabIndex. The badge follows the counts EventsDataModel sends through MessagingCenter,
 * which reach SetCounter.
 */
using BraneTec.Common.core.events;
using BraneTec.Common.Services.Routing;
using Plugin.Connectivity;
using Splat;
using System;
using Xamarin.Forms;

namespace BraneTec.Common.ViewModels.person
{
    /// <summary>
    /// The front page's tabs: header colours, the selected tab and the unread events badge
    /// </summary>
    public class FrontPageModel : BaseViewModel
    {
        private int _selectedIndex;
        private Color _defaultColor = Color.Gray;
        private Color _selectedColor = Color.Black;
        private int _eventCounter;
        private bool _isEventBadgeVisible;

        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();

        public event EventHandler<TabChangedEventArgs> SelectedTabIndex;

        public FrontPageModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                // Navigation is started without waiting for it, and the constructor still goes on
                // to subscribe.
                NavigationService.NavigateTo("///login");
            }

            // The notifications view tells the new unread count after a push or a read
            MessagingCenter.Subscribe<EventsDataModel, int>(this, EventsDataModel.EventCounterMessage, EventCounterChanged);
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                // The change notice, colour refresh and event all run even when the index is
                // unchanged, because SetProperty's result is not checked here.
                SetProperty(ref _selectedIndex, value);
                RefreshColors();
                SelectedTabIndex?.Invoke(this, new TabChangedEventArgs { Index = value });
            }
        }

        public Color DefaultColor
        {
            get => _defaultColor;
            set
            {
                if (SetProperty(ref _defaultColor, value)) RefreshColors();
            }
        }

        public Color SelectedColor
        {
            get => _selectedColor;
            set
            {
                if (SetProperty(ref _selectedColor, value)) RefreshColors();
            }
        }

        public Color Color0 => TabColor(0);

        public Color Color1 => TabColor(1);

        public Color Color2 => TabColor(2);

        public Color Color3 => TabColor(3);

        public int EventCounter
        {
            get => _eventCounter;
            set => SetProperty(ref _eventCounter, value);
        }

        public bool IsEventBadgeVisible
        {
            get => _isEventBadgeVisible;
            set => SetProperty(ref _isEventBadgeVisible, value);
        }

        /// <summary>
        /// A count of zero or below hides the badge; a count of 3 shows the badge with 3.
        /// </summary>
        public void SetCounter(int counter)
        {
            EventCounter = counter;
            IsEventBadgeVisible = counter > 0;
        }

        private void EventCounterChanged(EventsDataModel sender, int counter)
        {
            SetCounter(counter);
        }

        /// <summary>
        /// With SelectedIndex 2 and the default colours, Color2 is Black and the other three are
        /// Gray.
        /// </summary>
        private Color TabColor(int index) => index == SelectedIndex ? SelectedColor : DefaultColor;

        private void RefreshColors()
        {
            OnPropertyChanged(nameof(Color0));
            OnPropertyChanged(nameof(Color1));
            OnPropertyChanged(nameof(Color2));
            OnPropertyChanged(nameof(Color3));
        }
    }
}
