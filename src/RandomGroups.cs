using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace VeldaTro.Britenix.Portable.Library
{
	public class RandomGroups
	{
		/// <summary>
		/// Collects seeds from questions whose upper-cased name starts with ZZZRAN, keyed by that
		/// upper-cased name, then copies each into every program entry whose RandomName matches. A
		/// question with no data column is skipped. Two such questions with the same upper-cased
		/// name make SortedList.Add throw.
		/// </summary>
		public static SortedList<string, int> GetNamedRandomSeeds(ProjectDetailsPortable Pdp, InputRecordInfo iriCurrent, InputRecordBlock irb)
		{
			SortedList<string, int> snlNamed = new SortedList<string, int>();
			List<int> ilNameSeeds = new List<int>();
			for (int i = 0; i < Pdp.Entries.Count; i++)
			{
				var entry = Pdp.Entries[i];
				if (entry is ProgramEntry)
				{
					var pe = (ProgramEntry)entry;
					if (!string.IsNullOrWhiteSpace(pe.RandomName))
					{
						ilNameSeeds.Add(i);
					}
					continue;
				}
				if (entry is QuestionEntry)
				{
					var qe = (QuestionEntry)entry;
					// Upper-casing here and on RandomName below makes the name match
					// case-insensitive.
					string strNameU = qe.Name.ToUpper();
					if (strNameU.Length >= 6)
					{
						var strN6 = strNameU.Substring(0, 6);
						if (strN6 == "ZZZRAN")
						{
							// ColumnsInData is indexed by entry position, so it must have one slot
							// per entry in Pdp.Entries.
							int column = irb.ColumnsInData[i];
							if (column > 0)
							{
								var iei = iriCurrent.IeiDataValues[column];
								InputEntryValue iev = iei.ievCurrent;
								// A stored value of null leaves the seed at 0, which later means
								// "derive the order from the record seed and group name".
								int iSeed = 0;
								if (iev.ObjectValue != null)
								{
									iSeed = HandleRandom.GetValueFrom8Hex((string)iev.ObjectValue);
								}
								snlNamed.Add(strNameU, iSeed);
							}
						}
					}
				}
			}
			//Actually put the seeds in the programs
			foreach (int i in ilNameSeeds)
			{
				var pe = Pdp.Entries[i] as ProgramEntry;
				if (pe != null)
				{
					int iSeed = 0;
					//Seeds are relatively rare.
					snlNamed.TryGetValue(pe.RandomName.ToUpper(), out iSeed);
					pe.RandomSeed = iSeed;
				}
			}
			//Finished:
			return snlNamed;
		}

		/// <summary>
		/// Pairs each RandomBegin with the next RandomEnd of the same name, matched
		/// case-insensitively. A name used several times gives one RandomProgram holding several
		/// ranges, in entry order. A range with no end keeps the ToWhich given by
		/// RandomEntryRange(true).
		/// </summary>
		public static List<RandomProgram> GetRandomGroups(ProjectDetailsPortable Pdp)
		{
			List<RandomProgram> rl = new List<RandomProgram>();
			for (int i = 0; i < Pdp.Entries.Count; i++)
			{
				Entry entry = Pdp.Entries[i];
				if (entry.EntryType == EntryTypes.Program)
				{
					ProgramEntry entryP = (ProgramEntry)entry;
					switch (entryP.ProgramEntryType)
					{
						case ProgramEntryTypes.RandomBegin:
							RandomEntryRange rer = new RandomEntryRange(true) { FromWhich = i };
							//Do I have a random group by this name?
							bool blGotIt = false;
							foreach (var rp in rl)
							{
								if (String.Compare(rp.strName, entryP.Name, true) == 0)
								{
									blGotIt = true;
									rp.rerRandomOnly.Add(rer);
									break;
								}
							}
							if (!blGotIt)
							{
								//New name
								RandomProgram rpThis = new RandomProgram() { strName = entryP.Name };
								if (!string.IsNullOrWhiteSpace(entryP.RandomName))
								{
									// The seed is read only from the first RandomBegin of a name.
									// The seed fields of later blocks with the same name are
									// ignored.
									rpThis.RandomSeed = entryP.RandomSeed;
								}
								rpThis.rerRandomOnly.Add(rer);
								rl.Add(rpThis);
							}
							break;
						case ProgramEntryTypes.RandomEnd:
							//Assign it to the end/close on the most recent group
							bool blGotIt2 = false;
							foreach (var rp in rl)
							{
								if (String.Compare(rp.strName, entryP.Name, true) == 0)
								{
									blGotIt2 = true;
									//Get the last entry for this random group
									int iLast = rp.rerRandomOnly.Count - 1;
									if (iLast < 0)
										break; //Shouldn't happen.  Means no open on this group.
												   //If the last entry for this random group has no end, this is it!
									if (rp.rerRandomOnly[iLast].ToWhich >= 0)
										break; //Should never happen
									rp.rerRandomOnly[iLast].ToWhich = i;
									break;
								}
							}
							break;
					}
				}
			}
			return rl;
		}
		/// <summary>
		/// Builds rerAll, which covers First..Last in order. The blocks are shuffled among
		/// themselves, and the entries between them stay in place as non-random fill ranges. For
		/// example, with First=1, Last=10 and blocks 3-4 and 7-8, rerAll is 1-2, a block, 5-6, a
		/// block, 9-10. rerRandomOnly must be in ascending FromWhich order. rerAll is appended to,
		/// not cleared.
		/// </summary>
		public static void SortRandomGroup(InputRecordInfo iriCurrent, RandomProgram rp, int First, int Last)
		{
			try
			{
				//Here we sort the entries into complete set of entries in start order

				//Create an order that we can walk through
				if (rp.RandomSeed != 0)
				{
					rp.OrderList = RandomList.RandomListGet(rp.RandomSeed, rp.rerRandomOnly.Count);
				}
				else
				{
					rp.OrderList = RandomList.RandomListGet(iriCurrent.SeedToUse, rp.strName, rp.rerRandomOnly.Count);
				}
				//If File start > 1 then create a pseudo random block of 1 to file start - 1 as not to be used.
				//So if File start = 1 then I start adding at: -1 + 1 = 0;
				int Start = First - 1;
				int iOrderListCount = 0;
				foreach (RandomEntryRange entryGroupLong in rp.rerRandomOnly)
				{
					if (entryGroupLong.FromWhich > Start + 1)
					{
						RandomEntryRange rerFill = new RandomEntryRange(false);
						rerFill.FromWhich = Start + 1;
						rerFill.ToWhich = entryGroupLong.FromWhich - 1;
						rp.rerAll.Add(rerFill);
					}
					// The gap before each block is taken from the block's own position, but the
					// slot is filled by whichever block the shuffle picked.
					rp.rerAll.Add(rp.rerRandomOnly[rp.OrderList[iOrderListCount++]]);
					// Start follows the original block's end, so the fill ranges do not move.
					Start = entryGroupLong.ToWhich;
				}
				if (Start < Last)
				{
					RandomEntryRange rerFill = new RandomEntryRange(false);
					rerFill.FromWhich = Start + 1;
					rerFill.ToWhich = Last;
					rp.rerAll.Add(rerFill);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

	}

}
