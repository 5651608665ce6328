/*
 * Builds 8-step bass hit patterns for intensity levels 1 to 4 and returns per-bar variants of
 * them. Count_party must run first to fill BaseRhytms, which then stays fixed until it runs again.
 * Get_party picks a pattern by level and, on bars 1 and 3 of every four, passes it through
 * Modify_Bass to add or move hits.
 */
using System;
using Android.Content;
using Android.Content.Res;

namespace AutoMusic
{
	public class Bass
	{
		public bool [] zeros = new bool[8];

		/// <summary>
		/// Indexed by intensity minus one; entries are null until Count_party runs.
		/// </summary>
		private bool[][] BaseRhytms;

		private Random rand = new Random();

		private int maxIntens = 4;

		public Bass()
		{
			BaseRhytms = new bool[maxIntens][];
		}

		public void Count_party()
		{
			for (int i = 1; i <= maxIntens; i++)
			{
				BaseRhytms[i-1] = Count_Base_Rhytm(i);
			}
		}

		public bool [] Get_party(int TNum, int Intensity)
		{
			if(Intensity == 0)
			{
				// The same shared array is returned on every silent call.
				return zeros;
			}
			// Valid levels are 1 to 4; anything else indexes outside BaseRhytms.
			bool[] inp = YaMath.CopyBoolArray(BaseRhytms[Intensity-1],0,0);
			if (TNum % 4 == 1)
			{
				inp = Modify_Bass(inp, 1, Intensity);
			}
			else if (TNum % 4 == 3)
			{
				inp = Modify_Bass(inp, 2, Intensity);
			}
			return inp;
		}

		/// <summary>
		/// Level 1 is step 0 alone from either branch, level 2 picks one of three three-hit figures
		/// at random, level 3 sets every even step, and level 4 sets all eight.
		/// </summary>
		private bool[] Count_Base_Rhytm(int Intensity)
		{
			bool[] inp = new bool[8];
			for (int i = 0; i < 8; i++)
			{
				inp[i] = false;
			}
			if (Intensity == 1)
			{
				if (rand.Next(0, 2) == 0)
				{
					inp[0] = true;
				}
				else
				{
					inp[0] = true;
				}
			}
			else if (Intensity == 2)
			{
				int sel = rand.Next(0, 3);
				if (sel == 0)
				{
					inp[0] = true;
					inp[3] = true;
					inp[6] = true;
				}
				else if (sel == 1)
				{
					inp[0] = true;
					inp[2] = true;
					inp[5] = true;
				}
				else
				{
					inp[0] = true;
					inp[2] = true;
					inp[6] = true;
				}
			}
			else if (Intensity == 3)
			{
				inp[0] = true;
				inp[4] = true;
				inp[2] = true;
				inp[6] = true;
			}
			else if (Intensity == 4)
			{
				inp[0] = true;
				inp[6] = true;
				inp[7] = true;
				inp[2] = true;
				inp[3] = true;
				inp[4] = true;
				inp[1] = true;
				inp[5] = true;
			}
			return inp;
		}

		/// <summary>
		/// Edits and returns the array it is given, except case 0, which builds a new one. At level
		/// 2 the added hit depends on the figure: {0,3,6} gains 4, {0,2,5} gains 6, {0,2,6} gains
		/// 4.
		/// </summary>
		private bool[] Modify_Bass(bool[] Inp, int N, int Intensity)
		{
			bool[] outp = Inp;
			switch (N)
			{
				case 1:
					if (Intensity == 1)
					{
						outp[0] = false;
						outp[6] = true;
					}
					else if (Intensity == 2)
					{
						if (outp[3])
						{
							outp[4] = true;
						}
						else if (outp[5])
						{
							outp[6] = true;
						}
						else if (outp[2] && outp[6])
						{
							outp[4] = true;
						}
					}
					else if (Intensity == 3)
					{
						outp[6] = false;
						outp[5] = true;
						outp[1] = true;
					}
					else if (Intensity == 4)
					{
						outp[1] = true;
					}
					break;
				// Rebuilds one level lower for levels 3 and 4, so 4 becomes 3 and 3 becomes 2.
				case 0:
					if (Intensity > 2)
					{
						Intensity--;
					}
					outp = Count_Base_Rhytm(Intensity);
					break;
				case 2:
					if (Intensity == 1)
					{
						outp[0] = false;
						outp[4] = true;
						outp[6] = true;
					}
					else if (Intensity == 2)
					{
						if (outp[3])
						{
							outp[4] = true;
						}
						else if (outp[5])
						{
							outp[6] = true;
						}
						else if (outp[2] && outp[6])
						{
							outp[4] = true;
						}
					}
					else if (Intensity == 3)
					{
						outp[6] = false;
						outp[5] = true;
						outp[1] = true;
					}
					else if (Intensity == 4)
					{
						outp[1] = true;
					}
					break;
			}
			return outp;
		}
	}
}
