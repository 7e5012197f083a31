/*
 * Builds startup details holding the machine, user and domain names and the local time at startup.
 */
using System;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Generate some default data.
    /// </summary>
    public class DataStartup
    {
        /// <summary>
        /// Generate some default data.
        /// </summary>
        public static InputStartupDetails SetStartupInfo(string name)
        {
            string strUser;
            // A null or empty name falls back to the logged-in account name from the environment.
            if (string.IsNullOrEmpty(name))
            {
                strUser = Environment.UserName;
            }
            else
            {
                strUser = name;
            }

            InputStartupDetails isdContext = new InputStartupDetails()
            {
                StrMachineName = Environment.MachineName,
                StrUserName = strUser,
                StrUserDomainName = Environment.UserDomainName,
                DtAtStartup = DateTime.Now,
            };

            // Keeps only the time of day by putting the startup hour, minute and second on 1
            // January of EntryConstants.MinimumYear. Milliseconds are dropped.
            isdContext.TmAtStartup
                = new DateTime(EntryConstants.MinimumYear, 1, 1, isdContext.DtAtStartup.Hour, isdContext.DtAtStartup.Minute, isdContext.DtAtStartup.Second);

            return isdContext;
        }
    }
}
