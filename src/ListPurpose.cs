namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// What the file list on the home screen is showing files for.
    /// </summary>
    public enum ListPurpose
    {
        None,
        Interview,
        Download,
        Upload,
    }
}
