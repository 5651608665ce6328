/*
 * Precomputes rhythm patterns for each verse and part, then derives one bar's patterns into P per
 * call. Create_Parties walks the bar counter Nt through Nkupl verses of Nrhy × Ntac bars. At the
 * first bar of each verse it calls Count_Verse to fill PartyRhytms for every level, then resets
 * the counters. Recount_Parties reads the bar position from Nt, rebuilds parts 1 to 7 through
 * Count_Party and advances Nt. PartyRhytms, Average_Notes, P and Nloops must be allocated before
 * either call.
 */
using System;

namespace AutoMusic
{
	public class SymmetryCarry
	{
		Field field;

		private Random rand = new Random ();

		// Basic parameters
		private const int TactMax = 180;
		private const int PartyLength = 8;
		private const double best_lim = 0.8f;
		private const int Nhist = 16;
		private int Nloops;
		private int BlockSize;
		private int Nmel;
		private bool[] TParty;

		public double Velocity_step = 1f;
		public double Intensity_step = 1f;
		public int Nparallel = 3;

		public int Nt;
		public bool[][] Melody;
		public double[][][] MelodySym;
		/// <summary>
		/// The current bar's 8-step pattern for each part, rewritten by Count_Party. Entry 4 is
		/// edited in place, so it must already exist.
		/// </summary>
		public bool[][] P;
		public double[] I;
		public double[] V;

		private double[] MaxIntensity;

		public int[] vol;
		private int[,] LoopTeams;	// (Nteams, PartyLength)
		public double[] dI;
		public double[] dV;
		private double maxTotalViolation = 0.1, maxVelViolation = 0.15f;
		private double SymRequired = best_lim;
		public int[] Priority;
		public int v_Levels_filled;
		public int i_Levels_filled;
		private int prior_max;

		private double par = 1f, ort = 1f, curv = 0.7;
		private double same = 1f, against = 1f;
		public bool[][][] P_history;

		private int NotesCoef = 1;
		private double single = 0.6;

		public double Intensity_curr, Velocity_curr;

		private bool[][][] Period_Curr, Period_Next;

		public double Intensity_des, Velocity_des;

		public int[] Rhytmic_Struct;
		public int[] Rhytmic_Group;

		public int[] Intens_deviations;

		public bool[][][] DoubleBeat;

		public bool NewBeat = true;
		public int BeatLength = 2;
		public int Nkupl = 2, Nrhy = 4, Ntac = 4, Nbase = 4;

		public int NumKupl, TNum, RNum, KNum;

		public int Deviation = 1;

		public int[][][] rhytms, dgrades, mod_rhytm;
		public int [][] Average_Notes;

		/// <summary>
		/// PartyRhytms is indexed [verse][level][part]; only parts 0 to 3 are filled.
		/// </summary>
		public bool[][][][] PartyRhytms, PhraseRhytms;

		/// <summary>
		/// With Ntac 4, Nrhy 4 and Nkupl 2, Count_Verse runs at Nt 0 for verse 0 and at Nt 16 for
		/// verse 1. The loop ends at Nt 32, when KNum reaches 2.
		/// </summary>
		public void Create_Parties()
		{
			Nt = 0;
			do
			{
				TNum = Nt % Ntac;
				RNum = (Nt / Ntac) % Nrhy;
				KNum = (Nt / (Ntac * Nrhy));
				if (KNum != Nkupl)
				{
					if (Nt % (Ntac * Nrhy) == 0)
					{
						Count_Verse(KNum);
					}
					// Nt stops advancing once KNum equals Nkupl, which is what ends the loop.
					Nt++;
				}
			} while (KNum != Nkupl);
			Nt = 0;
			TNum = 0;
			RNum = 0;
			KNum = 0;
		}

		public void Recount_Parties(int Kmel, int Ktact, int NextLpre, int CurrHarm, int [] I)
		{
			TNum = Nt % Ntac;
			RNum = (Nt / Ntac) % Nrhy;
			KNum = (Nt / (Ntac * Nrhy));
			KNum = KNum % Nkupl;
			for (int Loop = 1; Loop < PartyLength; Loop++)
			{
				Count_Party(Loop, Kmel, TNum, RNum, KNum, Ktact, I[Loop] - 1);
			}
			Nt++;
		}

		/// <summary>
		/// Parts 1, 5 and 6 use Orient 0; all others use 1. For each level, parts 0 to 2 get a
		/// Count_Base_Rhytm pattern with level + 1 notes and part 3 gets a bass pattern.
		/// Make_division with 0 returns its input unchanged. Average_Notes ends up holding Nbase
		/// for every part.
		/// </summary>
		private void Count_Verse(int KNum)
		{
			int Orient;
			for (int Loop = 0; Loop < Nloops; Loop++)
			{
				// for sidel play every 2nd time
				switch (Loop)
				{
					case 1:
						Orient = 0;
						break;
					case 5:
						Orient = 0;
						break;
					case 6:
						Orient = 0;
						break;
					default:
						Orient = 1;
						break;
				}
				for (int Nintens = 0; Nintens < Nbase; Nintens++)
				{
					Average_Notes[KNum][Loop] = Nintens + 1;
					if (Loop <= 2)
					{
						bool[] inp = Count_Base_Rhytm(Average_Notes[KNum][Loop], Orient, false);
						PartyRhytms[KNum][Nintens][Loop] = YaMath.CopyBoolArray(Make_division(inp,0),0,0);
					}
					else if(Loop == 3)
					{
						bool[] inp = Party_for_Bass(Average_Notes[KNum][Loop]);
						PartyRhytms[KNum][Nintens][Loop] = YaMath.CopyBoolArray(Make_division(inp, 0),0,0);
					}
				}
			}
		}

		private void Count_Party(int Kloop, int Kmel, int TNum, int RNum, int KNum, int Ktact, int Intensity)
		{
			if (Intensity == -1) Intensity = 0;
			if (Kloop < 3)
			{
				P[Kloop] = YaMath.CopyBoolArray(PartyRhytms [KNum] [Intensity] [Kloop], 0, 0);
				// On odd bars, parts 0 to 2 drop their last hit and then clear step 0. On bar 3 of
				// every four, part 2 also drops one more hit, which may be step 4 and may leave
				// the part empty.
				if (TNum % 2 == 1)
				{
					P[Kloop] = Delete_End(1, P[Kloop], false, 0);
				}
				if (TNum % 4 == 3 && Kloop == 2)
				{
					P[Kloop] = Delete_End(1, P[Kloop], true, 1);
				}
				if (TNum % 2 == 1) P [Kloop] [0] = false;
			}
			else if(Kloop == 3)
			{
				P[Kloop] = YaMath.CopyBoolArray(PartyRhytms[KNum][Intensity][Kloop], 0, 0);
				// Intensity is the 0-based level here, and Modify_Bass takes 1..4.
				if (TNum % 4 == 1)
				{
					P[Kloop] = Modify_Bass(P[Kloop], 1, Intensity + 1);
				}
				else if (TNum % 4 == 3)
				{
					P[Kloop] = Modify_Bass(P[Kloop], 2, Intensity + 1);
				}
			}
			// Part 4 is not read from PartyRhytms. At level 0 it hits only step 0 of even bars, at
			// level 1 it hits step 0 of every bar, and at higher levels it keeps its previous
			// contents.
			if (Kloop == 4)
			{
				if (Intensity == 0)
				{
					for (int i = 0; i < PartyLength; i++)
					{
						P[Kloop][i] = (i == 0 && TNum % 2 == 0);
					}
					return;
				}
				else if(Intensity == 1)
				{
					for (int i = 0; i < PartyLength; i++)
					{
						P[Kloop][i] = (i == 0);
					}
				}
			}
		}

		/// <summary>
		/// Turns a list of step gaps into onsets on a 16-step grid: {4,4,8} gives onsets 0, 4 and
		/// 8. Entries must be positive and must sum to at least Nhist before the list runs out.
		/// </summary>
		private bool[] Mesh16_from_Rhytm(int[] Rhytm)
		{
			bool[] inp = new bool[Nhist];
			for (int i = 0; i < Nhist; i++)
			{
				inp[i] = false;
			}
			int pos = 0;
			int k = 0;
			while (pos < Nhist)
			{
				inp[pos] = true;
				pos += Rhytm[k++];
			}
			return inp;
		}

		/// <summary>
		/// Adds N hits, one per recursion. A candidate is an empty step i-l where step i-2l is set
		/// (indices wrap), or else the empty step half a bar from a hit. For {0,4}, step 6 and step
		/// 2 qualify, and one of them is picked at random.
		/// </summary>
		private bool[] Make_division(bool[] Mesh, int N)
		{
			if(N > 0)
			{
				int[,] freePlaces = new int[PartyLength,2];
				int index = 0;
				for (int i = 0; i < PartyLength; i++)
				{
					if (Mesh[i])
					{
						for (int l = 1; l < 3; l++)
						{
							if (!Mesh[(PartyLength + i - l) % PartyLength] && Mesh[(PartyLength + i - 2 * l) % PartyLength])
							{
								freePlaces[index, 0] = i;
								freePlaces[index++, 1] = (PartyLength + i - l) % PartyLength;
							}
							else if (!Mesh[(i+ PartyLength/2) % PartyLength])
							{
								freePlaces[index, 0] = i;
								freePlaces[index++, 1] = (i + PartyLength / 2) % PartyLength;
							}
						}
					}
				}
				bool[] inp = new bool[PartyLength];
				for (int i = 0; i < PartyLength; i++)
				{
					inp[i] = Mesh[i];
				}
				if(index > 0)
				{
					index = rand.Next(0, index);
					inp[freePlaces[index, 1]] = true;
				}
				return Make_division(inp, N - 1);
			}
			return Mesh;
		}

		/// <summary>
		/// Maps each hit to a drum by its place within each 8 steps. Step 0 maps to 0, step 4 to 1,
		/// and steps 2 and 6 to 2. Rests and all other steps get -1.
		/// </summary>
		public int[] DrumIndex(bool[] Mesh)
		{
			int[] above = new int[Mesh.Length];
			for (int i = 0; i < above.Length; i++)
			{
				if (!Mesh[i])
				{
					above[i] = -1;
				}
				else if(i%PartyLength == 0)
				{
					above[i] = 0;
				}
				else if(i % PartyLength == PartyLength/2)
				{
					above[i] = 1;
				}
				else if(Math.Abs(i%PartyLength - PartyLength/2) == PartyLength / 4)
				{
					above[i] = 2;
				}
				else
				{
					above[i] = -1;
				}
			}
			return above;
		}

		/// <summary>
		/// Counts set steps, or only even steps when OnlyMain is set.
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

		/// <summary>
		/// Returns steps 2, 3, 6 and 7 set; Horiz returns steps 0, 1, 4 and 5.
		/// </summary>
		public bool[] Vertical()
		{
			bool[] inp = new bool[] { false, false, true, false, false, false, true, false };
			inp[3] = true;
			inp[7] = true;
			return inp;
		}

		public bool[] Horiz()
		{
			bool[] inp = new bool[] { true, false, false, false, true, false, false, false };
			inp[1] = true;
			inp[5] = true;
			return inp;
		}

		/// <summary>
		/// Delete note from mesh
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
		/// Uses the same key order and retry loop as the Rhytm version; the random pick covers
		/// PartyLength/2, which is 4 keys.
		/// </summary>
		private bool[] Count_Base_Rhytm(int Nnotes, int Orient, bool OnlyMain) // Orient = 0 вертикаль, = 1 - горизонтаь
		{
			bool[] mesh = new bool[PartyLength];
			
			int[] pr_key = new int[4];

			//inverted mode (to count 0 and 4 )
			if (Orient == 0)
			{
				pr_key[0] = 0;
				pr_key[1] = 4;
				pr_key[2] = 1;
				pr_key[3] = 5;
			}
			else if(Orient == 1)
			{
				pr_key[0] = 6;
				pr_key[1] = 2;
				pr_key[2] = 3;
				pr_key[3] = 7;
			}


			while (Get_N_Notes(mesh,false) < Nnotes)
			{
				if (Get_N_Notes(mesh,true) == 0)
				{
					mesh[pr_key[0]] = true;
				}
				else if (Get_N_Notes(mesh,true)==1 && Orient == 0)
				{
					mesh[pr_key[1]] = true;
				}
				else if (Get_N_Notes(mesh,true) == 0 || OnlyMain == true)
				{
					mesh[pr_key[rand.Next(0, 2)]] = true;
				}
				else
				{
					mesh[pr_key[rand.Next(0, PartyLength / 2)]] = true;
				}

			}
			return mesh;
		}

		/// <summary>
		/// Builds the same four bass levels as Bass; level 1 is step 0 alone in both branches.
		/// </summary>
		private bool[] Party_for_Bass(int Intensity)
		{
			bool[] inp = new bool[PartyLength];
			for (int i = 0; i < PartyLength; i++)
			{
				inp[i] = false;
			}
			if (Intensity == 1)
			{
				if(rand.Next(0,2) == 0)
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
				if(sel == 0)
				{
					inp[0] = true;
					inp[3] = true;
					inp[6] = true;
				}
				else if(sel == 1)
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
		/// Edits the given array in place, except case 0. For example, level 1 with variant 1 turns
		/// {0} into {6}, and with variant 2 into {4,6}.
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
				case 0:
					if (Intensity > 2)
					{
						Intensity--;
					}
					outp = Party_for_Bass(Intensity);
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
