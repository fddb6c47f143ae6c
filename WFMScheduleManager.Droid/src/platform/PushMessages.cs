using System;
using BraneTec.Common.core.events;

namespace WFMScheduleManager.Droid.platform
{
    /// <summary>
    /// What a push message carries, as the server encrypts it into the data value under its key.
    /// </summary>
    public abstract class PushMessage
    {
        public Guid MessageId { get; set; }

        public AgentPushEventType PushEventType { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public DateTime ScheduleStartDate { get; set; }

        public DateTime ScheduleEndDate { get; set; }
    }

    /// <summary>A change of the person's assignment (data key "PersonAssignmentPushInfo").</summary>
    public class PersonAssignmentPushInfo : PushMessage
    {
    }

    /// <summary>A workflow control set change (data key "WorkflowControlSetPushEvent").</summary>
    public class WorkflowControlSetPushEvent : PushMessage
    {
    }
}
