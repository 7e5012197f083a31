/*
 * Finds where the reserved ZZZ entries sit in a project's entry list, as 1-based indexes. Each
 * entry name is checked by its first six characters, upper-cased, against nine fixed prefixes. A
 * value of 0 means no such entry was found. ZZZUNA can occur many times, so all of its positions
 * are collected in a list, while the others keep one position.
 */
using System;
using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
	{
	public class EntryPositionsZZZ
		{
		public int Base1ZZZSEQ { get; set; }
		public int Base1ZZZRAN { get; set; }
		public int Base1ZZZUNS { get; set; }
		public int Base1ZZZDTS { get; set; }
		public int Base1ZZZTMS { get; set; }
		public int Base1ZZZCNS { get; set; }
		public int Base1ZZZUNV { get; set; }
		public int Base1ZZZVFC { get; set; }
		public List<int> Base1ListZZZUNA { get; set; }

		public EntryPositionsZZZ()
			{
			}

		public EntryPositionsZZZ(ProjectDetailsPortable Pdp)
			{
			// For a repeated prefix other than ZZZUNA, the later entry overwrites the earlier one,
			// so the last match wins.
			for (int i = 0; i < Pdp.Entries.Count; i++)
				{
				Entry data = Pdp.Entries[i];

				// Names shorter than six characters cannot match and are skipped. Longer names
				// match on the prefix alone, so "zzzseq2" counts as ZZZSEQ.
				if (data.Name.Length >= 6)
					{
					string s = data.Name.Substring(0, 6).ToUpper();
					switch (s)
						{
						case "ZZZSEQ":
							// Stores a 1-based index, so the first entry (i = 0) gives 1 and 0
							// stays free to mean "not present".
							Base1ZZZSEQ = i + 1;
							break;
						case "ZZZRAN":
							Base1ZZZRAN = i + 1;
							break;
						case "ZZZUNS":
							Base1ZZZUNS = i + 1;
							break;
						case "ZZZDTS":
							Base1ZZZDTS = i + 1;
							break;
						case "ZZZTMS":
							Base1ZZZTMS = i + 1;
							break;
						case "ZZZCNS":
							Base1ZZZCNS = i + 1;
							break;
						case "ZZZUNV":
							Base1ZZZUNV = i + 1;
							break;
						case "ZZZVFC":
							Base1ZZZVFC = i + 1;
							break;
						case "ZZZUNA":
							// The list is created only on the first ZZZUNA match and stays null
							// when there is none.
							if (Base1ListZZZUNA == null)
								Base1ListZZZUNA = new List<int>();
							Base1ListZZZUNA.Add(i + 1);
							break;
						default:
							break;
						}
					}
				}
			}
		}



	} // end of namespace
