/*
 * Loads stored events from the database service into the notifications list and marks one read
 * when it is opened. Both Load and Open end by sending the current unread count through
 * MessagingCenter with this model as sender, which is the message FrontPageModel subscribes to for
 * its badge.
 */
using BraneTec.Common.Models;
using BraneTec.Common.Services.Data;
using BraneTec.Common.Services.Routing;
using Plugin.Connectivity;
using Splat;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraneTec.Common.ViewModels.person
{
    /// <summary>
    /// The stored events shown in the notifications tab
    /// </summary>
    public class EventsDataModel : BaseViewModel
    {
        /// <summary>
        /// Sent with the unread count after the list is reloaded or an event is read
        /// </summary>
        public const string EventCounterMessage = "EventCounter";

        private List<EventInfoItem> _events = new List<EventInfoItem>();

        private IRoutingService NavigationService { get; } = Locator.Current.GetService<IRoutingService>();
        private IDatabaseService DatabaseService { get; } = Locator.Current.GetService<IDatabaseService>();

        public EventsDataModel()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                NavigationService.NavigateTo("///login");
            }
        }

        public List<EventInfoItem> Events
        {
            get => _events;
            set => SetProperty(ref _events, value);
        }

        /// <summary>
        /// Reads the stored events, newest first, and tells the unread count
        /// </summary>
        public async Task Load()
        {
            // A null result from the database is treated as no events, so the list becomes empty
            // and the count is still sent.
            var rows = await DatabaseService.GetAllEventAsync() ?? new List<EventInfo>();

            // Each row is copied into a new EventInfoItem, so changing an item later does not
            // change the stored row.
            Events = rows.OrderByDescending(e => e.InsertDate)
                .Select(e => new EventInfoItem
                {
                    EventId = e.EventId,
                    Context = e.Context,
                    Title = e.Title,
                    Description = e.Description,
                    StartDate = e.StartDate,
                    EndDate = e.EndDate,
                    InsertDate = e.InsertDate,
                    EventType = e.EventType,
                    Status = e.Status
                })
                .ToList();

            await SendCounter();
        }

        /// <summary>
        /// Marks the event read and opens the schedule on its day
        /// </summary>
        public async Task Open(EventInfoItem item)
        {
            var row = await DatabaseService.GetEventAsync(item.EventId);
            // Status true is the state this method clears; the row is saved only when it changes,
            // and a missing row skips the save.
            if (row != null && row.Status)
            {
                row.Status = false;
                await DatabaseService.SaveEventAsync(row);
            }

            // The shown item is cleared even without a stored row, and the count is sent after the
            // save so it includes this change.
            item.Status = false;
            await SendCounter();

            // Only the date part of the start is kept, and the profile is saved before navigation
            // starts.
            IdentityService.ViewDate = item.StartDate.Date;
            await IdentityService.SaveUserProfile();
            await NavigationService.NavigateTo("///main/home?route=1&subroute=0");
        }

        private async Task SendCounter()
        {
            MessagingCenter.Send(this, EventCounterMessage, await DatabaseService.GetEventCounterAsync());
        }
    }
}
