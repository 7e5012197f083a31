namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Handler for ProjectDetailsPortable.EhInputCloseInterview: close the interview, EventInt holding why (an InputWhyZZZEND value).
    /// </summary>
    public delegate void EventHandlerInputCloseInterview(object sender, EventArgsInt e);
}
