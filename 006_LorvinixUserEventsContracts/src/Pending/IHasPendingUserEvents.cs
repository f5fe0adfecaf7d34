using System;

namespace Lorvinix.UserEvents.Contracts.Pending
{
    /// <summary>
    /// Indicates that a component has pending user events.
    /// </summary>
    public interface IHasPendingUserEvents
    {
        /// <summary>
        /// Gets the pending user events.
        /// </summary>
        /// <returns>the pending user events.</returns>
        PendingUserEvents GetPendingUserEvents();
        
        /// <summary>
        /// Raised when the pending user events change. 
        /// </summary>
        event EventHandler PendingUserEventsChanged;
    }
}
