using System;
using BraneTec.Common.Models;
using BraneTec.Common.ViewModels.person;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views.person
{
    /// <summary>
    /// The notifications tab: the stored events, newest first; a tap reads the event and opens its day
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsView : ContentView
    {
        private EventsDataModel ViewModel { get; } = Locator.Current.GetService<EventsDataModel>();

        public NotificationsView()
        {
            InitializeComponent();

            BindingContext = ViewModel;

            // a push stored a new event: reload the list and the badge
            MessagingCenter.Subscribe<App, EventInfo>(this, "EventInfo", EventInfoRefresh);
        }

        public async void PageAppearing()
        {
            try
            {
                await ViewModel.Load();
            }
            catch (Exception)
            {
            }
        }

        private async void EventInfoRefresh(App sender, EventInfo info)
        {
            await Device.InvokeOnMainThreadAsync(PageAppearing);
        }

        private async void Event_OnTapped(object sender, EventArgs e)
        {
            try
            {
                if ((sender as BindableObject)?.BindingContext is EventInfoItem item)
                {
                    await ViewModel.Open(item);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
