namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Handler for ProjectDetailsPortable.EhInputShowError: an error to show in the status bar.
    /// </summary>
    public delegate void EventHandlerInputShowError(object sender, EventArgsString e);
}
