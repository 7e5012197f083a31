namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// What reading a questionnaire package needs besides the package itself.
    /// </summary>
    public class InputGeneral
    {
        /// <summary>
        /// Gives the key material of input packages that the project holds once its temporary
        /// values are set (ProjectDetailsPortable.SetTempValues): the bytes mixed into the package
        /// key and the initialisation vector to start from. With the package key and the project's
        /// InputFileWhich values, PackageHandling.ReadQPSMRinp derives from them the key and
        /// initialisation vector of the package's check file. Copies are given, as the derivation
        /// changes them.
        /// </summary>
        /// <param name="Pdp">The project read from the package, with its temporary values set.</param>
        /// <param name="bInput">The 32 bytes mixed into the package key.</param>
        /// <param name="bInitVector">The 16-byte initialisation vector to start from.</param>
        public static void GetInputInfo(ProjectDetailsPortable Pdp, out byte[] bInput, out byte[] bInitVector)
        {
            bInput = (byte[])Pdp.InputFileKey.Clone();
            bInitVector = (byte[])Pdp.InputFileIV.Clone();
        }
    }
}
