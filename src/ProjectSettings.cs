namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Settings of the interviewing session for the project, kept with its start-up details.
    /// </summary>
    public class ProjectSettings
    {
    }
}
