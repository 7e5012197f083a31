using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The parts of an interviewing session on one package: the project, its options, the data
    /// block and file, the package's parts, the checks and the records interviewed.
    /// </summary>
    public class StartUpInputDetails
    {
        /// <summary>
        /// The project being interviewed.
        /// </summary>
        public ProjectDetailsPortable Pdp { get; set; }

        /// <summary>
        /// The options of the interview screen.
        /// </summary>
        public InputWindowOptions Iwo { get; set; }

        /// <summary>
        /// The records and the data file they are written to.
        /// </summary>
        public DataRecordBlock Drb { get; set; }

        /// <summary>
        /// The parts of the package: pictures, videos and the rest.
        /// </summary>
        public List<PackagePartInfo> PpiList { get; set; }

        /// <summary>
        /// The checks made on the records.
        /// </summary>
        public DataEditChecks Dec { get; set; }

        /// <summary>
        /// The state of every record interviewed in the session; a data row's column 4 holds its
        /// index here.
        /// </summary>
        public List<InputRecordInfo> IriAll { get; set; }

        /// <summary>
        /// The session's settings.
        /// </summary>
        public ProjectSettings Ps { get; set; }

        /// <summary>
        /// Whether any answer has been changed in the session.
        /// </summary>
        public bool ChangedData { get; set; }

        /// <summary>
        /// The state of the interview screen.
        /// </summary>
        public InputWindowInfo Iwi { get; set; }
    }
}
