/*
 * Generates 8-step patterns for one part at four note counts, placing hits in a priority order
 * chosen by Orient. Count_party fills one pattern per level. Get_party drops the last note on odd
 * bars and, for Orient 1, one more note on bar 3 of every four.
 */
using System;
using Android.Content;
using Android.Content.Res;

namespace AutoMusic
{
	public class Rhytm
	{
		public bool [] zeros = new bool[8];

		private bool[][] BaseRhytms;
		private int Orient;

		private Random rand = new Random();

		private int maxIntens = 4;

		public Rhytm(int _Orient)
		{
			Orient = _Orient;
			BaseRhytms = new bool[maxIntens][];
		}

		public void Count_party()
		{
			for (int i = 1; i <= maxIntens; i++)
			{
				BaseRhytms[i-1] = Count_Base_Rhytm(i, Orient, false);
			}
		}

		public bool [] Get_party(int TNum, int Intensity)
		{
			if(Intensity == 0)
			{
				return zeros;
			}
			bool[] inp = YaMath.CopyBoolArray(BaseRhytms[Intensity-1],0,0);
			if (TNum % 2 == 1)
			{
				inp = Delete_End(1, inp, false, 0);
			}
			if (TNum % 4 == 3 && Orient == 1)
			{
				inp = Delete_End(1, inp, true, 1);
			}
			return inp;
		}

		/// <summary>
		/// Sets keys until Nnotes steps are on. Orient 0 uses the order 0,4,1,5, so 2 notes give
		/// {0,4}. Orient 1 uses 6,2,3,7, and after step 6 every pick is random and retried until it
		/// lands on an empty key. Only four keys exist, so the loop can reach at most four notes.
		/// </summary>
		private bool[] Count_Base_Rhytm(int Nnotes, int Orient, bool OnlyMain)
		{
			bool[] mesh = new bool[8];

			int[] pr_key = new int[4];

			//inverted mode (to count 0 and 4 )
			if (Orient == 0)
			{
				pr_key[0] = 0;
				pr_key[1] = 4;
				pr_key[2] = 1;
				pr_key[3] = 5;
			}
			else if (Orient == 1)
			{
				pr_key[0] = 6;
				pr_key[1] = 2;
				pr_key[2] = 3;
				pr_key[3] = 7;
			}


			while (Get_N_Notes(mesh, false) < Nnotes)
			{
				if (Get_N_Notes(mesh, true) == 0)
				{
					mesh[pr_key[0]] = true;
				}
				else if (Get_N_Notes(mesh, true) == 1 && Orient == 0)
				{
					mesh[pr_key[1]] = true;
				}
				else if (Get_N_Notes(mesh, true) == 0 || OnlyMain == true)
				{
					mesh[pr_key[rand.Next(0, 2)]] = true;
				}
				else
				{
					mesh[pr_key[rand.Next(0, 4)]] = true;
				}

			}
			return mesh;
		}

		/// <summary>
		/// delete note from mesh
		/// </summary>
		/// <returns>The end.</returns>
		/// <param name="N">N.</param>
		/// <param name="inp">Inp.</param>
		public bool[] Delete_End(int N, bool[] inp, bool EvenMain, int till_Zero)
		{
			bool[] outp = inp;
			for (int i = inp.Length - 1; (N > 0 && i >= 0); i--)
			{
				if (Get_N_Notes(inp, false) > (1 - till_Zero))
				{
					if (outp[i] && i != 4)
					{
						outp[i] = false;
						N--;
					}
					else if (outp[i] && i == 4 && EvenMain)
					{
						outp[i] = false;
						N--;
					}
				}
			}
			return outp;
		}

		/// <summary>
		/// Even steps count as main; {0,1,4} gives 3, or 2 with OnlyMain.
		/// </summary>
		public int Get_N_Notes(bool[] Party, bool OnlyMain)
		{
			int N = 0;
			for (int i = 0; i < Party.Length; i++)
			{
				if (Party[i])
				{
					if (i % 2 == 0 || (i % 2 == 1 && OnlyMain == false))
					{
						N++;
					}
				}
			}
			return N;
		}
	}
}
