using System;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Who started the interviewing session, on which machine and when. The ZZZ session entries
    /// (ZZZCNS, ZZZUNS, ZZZDTS, ZZZTMS and the like) copy these into each record.
    /// </summary>
    public class InputStartupDetails
    {
        /// <summary>
        /// Name of the machine.
        /// </summary>
        public string StrMachineName { get; set; }

        /// <summary>
        /// Name of the interviewer.
        /// </summary>
        public string StrUserName { get; set; }

        /// <summary>
        /// Domain of the user.
        /// </summary>
        public string StrUserDomainName { get; set; }

        /// <summary>
        /// Date and time the session started.
        /// </summary>
        public DateTime DtAtStartup { get; set; }

        /// <summary>
        /// Time of day the session started, on 1 January of the minimum year.
        /// </summary>
        public DateTime TmAtStartup { get; set; }
    }
}
