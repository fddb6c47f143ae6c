using System;
using Xamarin.Forms;

namespace BraneTec.Common.core
{
    public static class RuntimeExecutor
    {
        /// <summary>
        /// Runs the action on the main thread after the current work
        /// </summary>
        public static void OnPostEntry(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
