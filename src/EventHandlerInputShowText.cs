namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Handler for ProjectDetailsPortable.EhInputShowText: text to show in the status bar.
    /// </summary>
    public delegate void EventHandlerInputShowText(object sender, EventArgsString e);
}
