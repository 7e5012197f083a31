namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The project's options for analysis files (ProjectDetailsPortable.afo). The interviewing app
    /// reads none of them, so this holds nothing.
    /// </summary>
    public class AnalysisFileOptions
    {
    }
}
