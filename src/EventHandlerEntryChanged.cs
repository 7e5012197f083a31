namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Handler for ProjectDetailsPortable.EhEntryChanged: an entry, or the project, has changed.
    /// </summary>
    public delegate void EventHandlerEntryChanged(object sender, EventArgsEntryChanged e);
}
