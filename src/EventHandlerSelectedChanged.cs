namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Handler for ProjectDetailsPortable.EhSelectedChanged: a sender changed the selection in a control.
    /// </summary>
    public delegate void EventHandlerSelectedChanged(object sender, System.EventArgs e);
}
