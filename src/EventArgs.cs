using System;
using System.Linq;


namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Detailed arguments to describe what entry, or other, change has been made.
    /// </summary>
    public class EventArgsEntryChanged : EventArgs
    {
        public Entry entry = null;

        public EventArgsEntryChanged(Entry entry)
        {
            this.entry = entry; 
        }

        /// <summary>
        /// With this constructor, handlers get a null entry.
        /// </summary>
        public EventArgsEntryChanged()
        {
            this.entry = null;
        }
    }


    /// <summary>
    /// A changed filter, and the location of the update
    /// </summary>
    public class EventArgsFilterUpdated : EventArgs
    {
        public FilterWhatChanged fcw;

        public EventArgsFilterUpdated(FilterWhatChanged fcwNew)
        {
            this.fcw = fcwNew;
        }
    }

    /// <summary>
    /// A need to call help, and on what topic
    /// </summary>
    public class EventArgsHelpCall : EventArgs
    {
        public string strTopic;

        public EventArgsHelpCall(string strTopicNew)
        {
            this.strTopic = strTopicNew;
        }
    }

    /// <summary>
    /// When a edited value has been finished with, could move on to another entry
    /// </summary>
    public class EventArgsComplete : EventArgs
    {
        public bool MoveOn { get; set; }
        public bool UsedEnter { get; set; }


        /// <summary>
        /// The argument order is UsedEnter then MoveOn, the reverse of the property order above.
        /// </summary>
        public EventArgsComplete(bool UsedEnterNew, bool MoveOnNew)
        {
            this.MoveOn = MoveOnNew;
            this.UsedEnter = UsedEnterNew;
        }
    }

    /// <summary>
    /// For things like bit switches to pass back from events
    /// </summary>
    public class EventArgsString : EventArgs
    {
        public string EventString { get; set; }

        public EventArgsString(string EventStringNew)
        {
            this.EventString = EventStringNew;
        }
    }

    public class EventArgsInt : EventArgs
    {
        public int EventInt { get; set; }

        public EventArgsInt(int EventIntNew)
        {
            this.EventInt = EventIntNew;
        }
    }
}
