/*
 * Builds 8-step hit patterns for kick, snare and hat (drum index 0, 1, 2) at four intensity levels
 * and returns copies for each bar. Count_Party fills PhraseRhytms once. Get_Party reads a pattern
 * by drum and level and, for the kick only, may add a hit on step 2 on even bars after the first.
 * Intensity 0 returns the shared 16-entry zeros array instead of an 8-step grid.
 */
using System;
using Android.Content;
using Android.Content.Res;

namespace AutoMusic
{
	public class Drums
	{
		public bool[] zeros = new bool[16];

		/// <summary>
		/// Indexed [drum][intensity - 1]; null until Count_Party runs.
		/// </summary>
		private bool[][][] PhraseRhytms;

		private Random rand = new Random();

		private int maxIntens = 4;

		private int Ndrums = 3;
		public Drums()
		{
			PhraseRhytms = new bool[Ndrums][][];
			for (int i = 0; i < Ndrums; i++)
			{
				PhraseRhytms[i] = new bool[maxIntens][];
			}
		}

		public void Count_Party()
		{
			for (int i = 0; i < Ndrums; i++)
			{
				for (int l = 1; l <= maxIntens; l++)
				{
					if (i == 0)
					{
						PhraseRhytms[i][l-1] = Phrase_for_Kick(l);
					}
					else if (i == 1)
					{
						PhraseRhytms[i][l - 1] = Phrase_for_Snare(l);
					}
					else if (i == 2)
					{
						PhraseRhytms[i][l - 1] = Phrase_for_Hat(l);
					}
				}
			}
		}

		public bool[] Get_Party(int TNum, int Intensity, int Ndrum)
		{
			if (Intensity == 0) return zeros;
			bool[] inp = YaMath.CopyBoolArray(PhraseRhytms[Ndrum][Intensity-1],0,0);
			// Applies only to the kick at levels 3 and 4, on bars 2, 4, 6 and so on; bar 0 stays
			// plain. Level 4 already sets step 2, so only level 3 can change.
			if (Intensity >= 3 && TNum % 2 == 0 && Ndrum == 0 && TNum > 0)
			{
				inp = Modify_Kick(inp, 0);
			}
			return YaMath.CopyBoolArray(inp,0,0);
		}

		/// <summary>
		/// Level 3 is {0,4} plus one random neighbour, step 5 or step 1; level 4 sets all even
		/// steps.
		/// </summary>
		private bool[] Phrase_for_Kick(int Nnotes)
		{
			bool [] inp = new bool[8];
			for (int i = 0; i < inp.Length; i++)
			{
				inp[i] = false;
			}
			if (Nnotes == 1)
			{
				inp[0] = true;
			}
			else if(Nnotes == 2)
			{
				inp[0] = true;
				inp[4] = true;
			}
			else if(Nnotes == 3)
			{
				inp[0] = true;
				inp[4] = true;
				if(rand.Next(0,2) == 0)
				{
					inp[4 + 1] = true;
				}
				else
				{
					inp[0 + 1] = true;
				}
			}
			else if(Nnotes == 4)
			{
				inp[0] = true;
				inp[4] = true;
				inp[2] = true;
				inp[6] = true;
			}
			return inp;
		}

		/// <summary>
		/// Levels 2 and 3 give the same backbeat on steps 2 and 6; level 4 sets the odd steps.
		/// </summary>
		private bool[] Phrase_for_Snare(int Nnotes)
		{
			bool[] inp = new bool[8];
			for (int i = 0; i < inp.Length; i++)
			{
				inp[i] = false;
			}
			if (Nnotes == 1)
			{
				inp[4] = true;
			}
			else if (Nnotes == 2)
			{
				inp[2] = true;
				inp[6] = true;
			}
			else if (Nnotes == 3)
			{
				inp[2] = true;
				inp[6] = true;
			}
			else if (Nnotes == 4)
			{
				inp[1] = true;
				inp[5] = true;
				inp[3] = true;
				inp[7] = true;
			}
			return inp;
		}

		private bool[] Phrase_for_Hat(int Nnotes)
		{
			bool[] inp = new bool[8];
			for (int i = 0; i < inp.Length; i++)
			{
				inp[i] = false;
			}
			if (Nnotes == 1)
			{
				inp[2] = true;
				inp[6] = true;
			}
			else if (Nnotes == 2)
			{
				inp[1] = true;
				inp[3] = true;
				inp[5] = true;
				inp[7] = true;
			}
			else if (Nnotes >= 3)
			{
				inp[1] = true;
				inp[3] = true;
				inp[5] = true;
				inp[7] = true;
			}
			return inp;
		}

		private bool[] Modify_Kick(bool[] Inp, int N)
		{
			bool[] outp = Inp;
			// One chance in three to add step 2.
			if(rand.Next(0,3) == 0)
			{
				outp[2] = true;
			}
			return outp;
		}

		/// <summary>
		/// N 0 moves a hit from step 0 to step 4 when 4 is empty; N 1 adds steps 6 and 7.
		/// </summary>
		private bool[] Modify_Snare(bool[] Inp, int N)
		{
			bool[] outp = Inp;
			if (N == 0)
			{
				if (outp[0] && !outp[4])
				{
					outp[4] = true;
					outp[0] = false;
				}
			}
			else if (N == 1)
			{
				outp[7] = true;
				outp[6] = true;
			}
			return outp;
		}
	}
}
