/*
 * Forwards navigation requests to the current Xamarin.Forms Shell, covering route navigation,
 * popping the navigation stack and popping the modal stack. Each method catches only exceptions
 * thrown while the call is starting, and returns an already completed task when that happens. A
 * failure inside the returned task reaches whoever awaits it.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BraneTec.Common.Services.Routing
{
    public class ShellRoutingService : IRoutingService
    {
        public Task NavigateTo(string route)
        {
            try
            {
                return Shell.Current.GoToAsync(route);
            }
            catch
            {
            }

            return Task.CompletedTask;
        }

        public Task GoBack()
        {
            try
            {
                return Shell.Current.Navigation.PopAsync();
            }
            catch
            {
            }

            return Task.CompletedTask;
        }

        public Task GoBackModal()
        {
            try
            {
                return Shell.Current.Navigation.PopModalAsync();
            }
            catch
            {
            }

            return Task.CompletedTask;
        }
    }
}
