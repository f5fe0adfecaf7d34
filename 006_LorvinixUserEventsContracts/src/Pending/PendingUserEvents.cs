using System.Collections.ObjectModel;

namespace Lorvinix.UserEvents.Contracts.Pending
{
    /// <summary>
    /// Represents a pending push of user events to a collection of user Ids.
    /// </summary>
    public class PendingUserEvents
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PendingUserEvents" /> class.
        /// </summary>
        /// <param name="eventNames">The event names.</param>
        /// <param name="userIds">The user ids.</param>
        public PendingUserEvents(  ReadOnlyCollection< string > eventNames,
                                   ReadOnlyCollection< string > userIds )
        {
            // The collections are stored as given, with no null check or copy, so EventNames and
            // UserIds return exactly what the caller passed, including null.
            m_eventNames = eventNames;
            m_userIds = userIds;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PendingUserEvents" /> class.
        /// </summary>
        /// <param name="eventNames">The event names.</param>
        /// <param name="userIds">The user ids.</param>
        /// <param name="onComplete">The action invoked on completion.</param>
        public PendingUserEvents( ReadOnlyCollection< string > eventNames,
                                  ReadOnlyCollection< string > userIds,
                                  System.Action< PendingUserEvents > onComplete )
            : this( eventNames, userIds )
        {
            m_onComplete = onComplete;
        }

        private readonly ReadOnlyCollection< string > m_eventNames;
        private readonly ReadOnlyCollection< string > m_userIds;
        /// <summary>
        /// Null when built by the two-argument constructor.
        /// </summary>
        private readonly System.Action< PendingUserEvents > m_onComplete;

        /// <summary>
        /// Gets the event names.
        /// </summary>
        public ReadOnlyCollection< string > EventNames
        {
            get { return m_eventNames; }
        }
                
        /// <summary>
        /// Gets the user ids.
        /// </summary>
        public ReadOnlyCollection< string > UserIds
        {
            get { return m_userIds; }
        }

        /// <summary>
        /// Completes this instance.
        /// </summary>
        public virtual void Complete()
        {
            // Without an onComplete callback, Complete does nothing, so the two-argument
            // constructor gives an item whose completion nobody observes. Subclasses may override
            // Complete.
            if( m_onComplete != null )
            {
                // The callback gets this same instance, so one handler can serve many pending
                // items and tell which one finished.
                m_onComplete( this );
            }
        }
    }
}
