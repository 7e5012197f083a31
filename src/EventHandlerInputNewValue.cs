namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Handler for ProjectDetailsPortable.EhInputNewValue: a new value at the entry whose position on screen is EventInt.
    /// </summary>
    public delegate void EventHandlerInputNewValue(object sender, EventArgsInt e);
}
