using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;



namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Gives a repeatable permutation of 0..HowMany-1 from a seed. The same seed and count always
	/// give the same order within one .NET Random implementation.
	/// </summary>
	public class RandomList
	{
		/// <summary>
		/// MD5 of the UTF-8 name is used only to turn the name into a stable number, not for
		/// security. Both parts pass through Math.Abs before they are XORed.
		/// </summary>
		public static int[] RandomListGet(int Seed, string strName, int HowMany)
		{
			//Here we create the seed from Name of the block
			MD5CryptoServiceProvider csp = new MD5CryptoServiceProvider();
			byte[] hash = csp.ComputeHash(Encoding.UTF8.GetBytes(strName));
			// get what we need from the hash
			int iFromName = Math.Abs(BitConverter.ToInt32(hash, 0));
			//Besides any seed provided in the script (on this group
			int iSeedUse = Math.Abs(Seed);

			return RandomListGet(iSeedUse ^ iFromName, HowMany);
		}
		public static int[] RandomListGet(int Seed, int HowMany)
		{
			if (HowMany <= 0)
			{
				// Callers get null, not an empty array, for a count of 0 or less.
				return null;
			}
			int[] iGot = new int[HowMany];
			int iGotCount = 0;

			List<int> il = new List<int>(HowMany);
			//Put the positions into a list
			for (int i = 0; i < HowMany; i++)
			{
				il.Add(i);
			}
			Random r = new Random(Seed);
			// Two values are thrown away before drawing. Removing these calls would change every
			// order already produced from the same seeds.
			r.Next();
			r.Next();
			while (il.Count > 0)
			{
				//Get a number from the random number generator that provides a position in remainder group (0 -> remainder group count)
				int iPosInRemainder = r.Next(il.Count);
				//Get the actual entry from the remainder group using that position
				//With this number so far I have specified a position
				//Get the value in the position
				int iGetPosition = il[iPosInRemainder];
				iGot[iGotCount++] = iGetPosition;
				//Take that position out of the list so it won't be gotten again.
				il.RemoveAt(iPosInRemainder);
			}
			return iGot;
		}
	}

}
