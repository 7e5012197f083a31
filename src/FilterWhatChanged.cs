namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// What changed in a filter, passed with EventArgsFilterUpdated. Nothing in the interviewing
    /// app raises that event, so this holds nothing.
    /// </summary>
    public class FilterWhatChanged
    {
    }
}
