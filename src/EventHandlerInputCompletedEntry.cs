namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Handler for ProjectDetailsPortable.EhInputCompletedEntry: an edited value is finished with.
    /// </summary>
    public delegate void EventHandlerInputCompletedEntry(object sender, EventArgsComplete e);
}
