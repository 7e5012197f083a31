namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// One line of the list shown beside the interview.
    /// </summary>
    public class ListViewContent
    {
    }
}
