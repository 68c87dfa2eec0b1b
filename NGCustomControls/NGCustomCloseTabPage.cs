using System;
using System.Windows.Controls;

namespace NGCustomControls
{
    /// <summary>
    /// A tab page that can ask its host to close it.
    /// </summary>
    public class NGCustomCloseTabPage : TabItem
    {
        /// <summary>
        /// Raised to ask the host to close the tab; the argument is the Guid of the tab.
        /// </summary>
        public event EventHandler<Guid> TabCloseRequested;

        /// <summary>
        /// Raises TabCloseRequested for the tab with the given Guid.
        /// </summary>
        public void CallTabCloseRequestedEvent(Guid tabGuid)
        {
            EventHandler<Guid> handler = TabCloseRequested;
            if (handler != null)
            {
                handler(this, tabGuid);
            }
        }
    }
}
