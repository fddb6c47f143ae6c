namespace BraneTec.Common.core.events
{
    /// <summary>
    /// Kinds of push messages the platform service stores as events
    /// </summary>
    public enum AgentPushEventType
    {
        ShiftModified,
        PersonAssignment,
        WorkflowControlSet,
        PersonActivityTrigger
    }
}
