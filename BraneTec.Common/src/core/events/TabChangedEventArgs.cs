/*
 * Carries the newly selected tab's index to SelectedTabIndex handlers.
 */
using System;

namespace BraneTec.Common.core.events
{
    public class TabChangedEventArgs : EventArgs
    {
        public int Index { get; set; }
    }
}
