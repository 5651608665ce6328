/*
 * Builds one eight-bar musical period by picking random structural patterns (bar-pair rhythm
 * labels, scale grouping, harmony, melody labels, cadences, timbre) and then filling each Tact
 * from left to right. The constructor allocates the bars and the chord-grade arrays, and
 * Period_Create must run next. It fills the pattern fields in a fixed order before its per-bar
 * loop reads them. A bar whose rhythm or melody label matches an earlier bar is given that earlier
 * bar's rhythm or grades as a template, so bars must be built in order. Mesh_GradeCreate then
 * spreads one bar's chord grades over eight steps, using the ChordDist computed in Period_Create.
 */
using System;


namespace AutoMusic
{
	public class Period
	{
		/// <summary>
		/// Count of bars. Several arrays and loops below use a literal 8, so they assume this stays
		/// 8.
		/// </summary>
		public int Length = 8;
		public Tact[] Tacts;
		public Field field;
		public int Dur;
		Random rand = new Random();
		/// <summary>
		/// Handed to every Tact at construction. Set_Dur changes both this value and each bar's
		/// copy.
		/// </summary>
		public int min_Dur = 220;
		int oct;
		char Tonalty;
		char Alter;

		public int[][] MeshIndexer = new int[8][];
		/// <summary>
		/// Indexed [bar][step 0..7][grade 0..3] and filled by Mesh_GradeCreate.
		/// </summary>
		public int[][][] MeshChordGrades;
		public int[][] BassGrades;
		public int[] ChordDist;

		public float PowerDyn = 150;



		public int Instr_shift;

		public int MetrLength;

		public int[][][] Grade_chord;
		public int[][][] Codes_chord;

		public int[] Scale_Struct;
		public int LPretact;
		public int[] PreTact;
		public int[] Rhytmic_Struct;
		public int[] Rhytmic_Group;
		public int[] Harmonic_Struct;
		public int[] Melodic_Struct;
		public int[] Melodic_Group;
		public string BaseNotes;
		public string PreTactBase;
		public string JumpType;
		public string[] Cadances;
		public int[] siN;
		public bool[] HasPreTact;
		public bool[] AddedPreTact;
		public string[] TembreInstruments;


		public int Hier = 1;


		public byte[][][] TembreNotes;

		public byte[][][] Notes;
		public string[] Instruments;

		public bool should_load = true;



		public int[,] LoopLimits;
		public int[] Shifts;
		public int[][] Instr_Lim;

		public byte[][] NatureBytes;

		public int[] MelInterv;


		/// <summary>
		/// One entry per pair of bars. Each odd bar k reserves Last_Notes[k/2] units of its Tsize
		/// for its closing note.
		/// </summary>
		public int[] Last_Notes = new int[4];

		public byte[][] SampleBytes = new byte[10][];
		public int up;


		/// <summary>
		/// Units per bar, passed to Rhytm_Set as the bar's total length.
		/// </summary>
		public int Tsize = 8;
		public int Highest = 22;
		public int Lowest = 12;
		public int Ntemb = 2;

		/// <summary>
		/// Divides 64 to size TembreStruct: 64 / 4 gives 16 entries.
		/// </summary>
		public int qT = 4;

		public int[] TembreStruct;

		public Period(Field e_field)
		{
			field = e_field;
			Tacts = new Tact[Length];
			Tonalty = (char)(67 + rand.Next(0, 1));
			oct = 0;
			Grade_chord = new int[8][][];
			Codes_chord = new int[8][][];
			for(int i = 0; i < Length; i++)
			{
				Tacts[i] = new Tact();
				Tacts[i].Initialize(min_Dur, field);
				Tacts[i].Ntact = i;
			}

			MeshChordGrades = new int[8][][];
			BassGrades = new int[8][];
			for (int i = 0; i < 8; i++)
			{
				MeshChordGrades[i] = new int[8][];
				for (int j = 0; j < 8; j++)
				{
					MeshChordGrades[i][j] = new int[4];
				}

				BassGrades[i] = new int[8];
			}

			for (int i = 0; i < 8; i++)
			{
				MeshIndexer[i] = new int[16];
			}

			// Only the outer array is sized here, by field.Nloop; the inner arrays stay null until
			// assigned.
			Notes = new byte[field.Nloop][][];
			TembreNotes = new byte[Ntemb][][];
		}

		

		

		/// <summary>
		/// The order of calls matters. Get_PreTact sets LPretact before the Last_Notes loop reads
		/// it, and Get_Scale_str must run before PreTactStr.
		/// </summary>
		public void Period_Create(Field field, int Intensity)
		{
			Rhytmic_Struct = Get_Rhytmic_str();
			Rhytmic_Group = Get_RhytmicGroup(Intensity);

			Scale_Struct = Get_Scale_str();
			PreTact = Get_PreTact();
			Harmonic_Struct = Get_Harmonic_str();

			Melodic_Struct = Get_Melodic_str();
			Melodic_Group = Get_MelodicGroup();

			Get_Base_Type();
			JumpType = Get_Jump_Type();
			Cadances = Get_Cadances();
			Get_Tembral_Structure();
			PreTactStr();

			Create_ChordRhytm();

			// Produces closing lengths that never shrink. L0 is 2 or 4 (4 when LPretact is 3), L1
			// ranges from L0 up to 6, and L3 from L1 up to 8. The loop retries whenever L3 equals
			// L0, so the last pair always closes on a longer note than the first. Example: L0=2,
			// L1=4, L3=6.
			do
			{
				if (LPretact < 3)
				{
					Last_Notes[0] = 2 * rand.Next(1, 3);
				}
				else {
					Last_Notes[0] = 4;
				}

				Last_Notes[2] = Last_Notes[0];

				Last_Notes[1] = 2 * rand.Next((Last_Notes[0] + 1) / 2, 4);
				Last_Notes[3] = 2 * rand.Next(Last_Notes[1] / 2, Tsize / 2 + 1);
			} while (Last_Notes[0] == Last_Notes[3]);


			for (int k = 0; k < Length; k++)
			{

				Tacts[k].field = field;

				int N = 0;
				int[] Rhytm = new int[0];
				int summ = 0;
				// Only the second bar of each pair reserves a closing note; even bars keep N at 0.
				if (k % 2 == 1)
				{
					N = Last_Notes[k / 2];
				}
				summ += N;

				// A match means an earlier bar with the same pair label and the same parity
				// exists, and its rhythm is passed on as a template.
				if (Get_Rhytm_N(k) == -1)
				{
					Tacts[k].Rhytm_Set(Tsize - summ, Rhytmic_Group, N, Rhytm, Tsize, null);
				}
				else {
					Tacts[k].Rhytm_Set(Tsize - summ, Rhytmic_Group, N, Rhytm, Tsize, Get_Rhytm_from_Tact(Get_Rhytm_N(k)));
				}

				string Cad;
				if (k % 2 == 1)
				{
					Cad = Cadances[k / 2];
				}
				else {
					Cad = "";
				}

				// The last grade of the previous bar, or -1 for the first bar.
				int PrevGr = -1;
				if (k > 0)
				{
					PrevGr = Tacts[k - 1].Grade[Tacts[k - 1].Grade.Length - 1];
				}

				if (Get_Melody_N(k) == -1)
				{
					Tacts[k].Freq_Set(Harmonic_Struct[k], BaseNotes, PreTactBase, Freq_Diapasone(k), Melodic_Group, null, null, Cad, JumpType, PrevGr, 0);
				}
				else {
					// Along with the earlier bar's grades and rhythm, passes the difference of the
					// two bars' harmonic degrees, for example 5 − 1 = 4.
					int mel_N = Get_Melody_N(k);
					Tacts[k].Freq_Set(Harmonic_Struct[k], BaseNotes, PreTactBase, Freq_Diapasone(k), Melodic_Group, Get_Grades(mel_N), Get_Rhytm_from_Tact(mel_N), Cad, JumpType, PrevGr, Harmonic_Struct[k] - Harmonic_Struct[mel_N]);
				}
			}

		}

		/// <summary>
		/// Walks steps 0..7 and moves to the next chord once step i reaches that chord's start in
		/// ChordDist. With ChordDist {0,4}, steps 0-3 copy chord 0 and steps 4-7 copy chord 1.
		/// Grade_chord[Kt] must already hold at least ChordDist.Length chords of at least four
		/// grades each.
		/// </summary>
		public void Mesh_GradeCreate(int Kt)
		{
			int Indx = 0;

			for (int i = 0; i < 8; i++)
			{
				if (Indx < this.ChordDist.Length - 1 && i == this.ChordDist[Indx + 1])
				{
					Indx++;
				}

				for (int j = 0; j < 4; j++)
				{
					this.MeshChordGrades[Kt][i][j] = this.Grade_chord[Kt][Indx][j];
				}
			}
		}

		public void Apply_Hierarchy()
		{
			for (int i = 0; i < 8; i++)
			{
				Tacts[i].Multiply_Dur(Hier);
			}
		}

		public void Set_Dur(int dur)
		{
			min_Dur = dur;
			for (int i = 0; i < Tacts.Length; i++)
			{
				Tacts[i].min_dur = dur;
			}
		}

		/// <summary>
		/// Every pattern sums to 8, one group length per run of bars; PreTactStr relies on this.
		/// </summary>
		int[] Get_Scale_str()
		{
			int[] arr1 = { 2, 2, 4 };
			int[] arr2 = { 2, 2, 1, 1, 2 };
			int[] arr3 = { 1, 1, 2, 1, 1, 2 };
			int[] arr4 = { 2, 2, 2, 2 };

			int[] Scale_Struct = new int[4];
			int N = rand.Next(0, 4);
			if (N == 0)
			{
				Scale_Struct = arr1;
			}
			else if (N == 1)
			{
				Scale_Struct = arr2;
			}
			else if (N == 2)
			{
				Scale_Struct = arr3;
			}
			else if (N == 3)
			{
				Scale_Struct = arr4;
			}

			return Scale_Struct;
		}

		/// <summary>
		/// Only the choice of LPretact (0, 2, 2 or 3) depends on N; AddedPreTact is reset to all
		/// false.
		/// </summary>
		int[] Get_PreTact()
		{
			int[] arr1 = { };
			int[] arr2 = { 1, 1 };
			int[] arr3 = { 2 };
			int[] arr4 = { 1, 1, 1 };

			int[] PreTact = new int[4];
			int N = rand.Next(0, 4);
			AddedPreTact = new bool[8];
			for (int i = 0; i < 8; i++)
			{
				AddedPreTact[i] = false;
			}
			if (N == 0)
			{
				LPretact = 0;
			}
			else if (N == 1)
			{
				LPretact = 2;
			}
			else if (N == 2)
			{
				LPretact = 2;
			}
			else if (N == 3)
			{
				LPretact = 3;
			}

			return arr1;
		}

		/// <summary>
		/// Marks the first bar of each scale group. For {2,2,4} it marks bars 0, 2 and 4. The loop
		/// skips the last group, so the running index stays below 8.
		/// </summary>
		void PreTactStr()
		{
			HasPreTact = new bool[8];
			for (int i = 0; i < 8; i++)
			{
				HasPreTact[i] = false;
			}

			int ind = 0;

			HasPreTact[0] = true;

			for (int i = 0; i < Scale_Struct.Length - 1; i++)
			{
				ind += Scale_Struct[i];
				HasPreTact[ind] = true;
			}
		}

		/// <summary>
		/// Each start is 8*m+2; bars listed in siN start LPretact earlier. The matching assumes siN
		/// is in ascending order.
		/// </summary>
		int[] Get_Se(int[] siN)
		{
			int[] Se = new int[8];
			int ss = 0;
			for (int m = 0; m < Se.Length; m++)
			{
				if (m == siN[ss])
				{
					Se[m] = 8 * m + 2 - LPretact;
					ss++;
				}
				else {
					Se[m] = 8 * m + 2;
				}
			}
			return Se;
		}

		/// <summary>
		/// One label per pair of bars. Pairs with equal labels share rhythm through Get_Rhytm_N.
		/// </summary>
		int[] Get_Rhytmic_str()
		{
			int[] arr1 = { 1, 1, 1, 1 };
			int[] arr2 = { 1, 1, 2, 2 };
			int[] arr3 = { 1, 2, 1, 2 };
			int[] arr4 = { 1, 2, 2, 1 };

			int[] RStr = new int[4];
			int N = rand.Next(0, 4);
			if (N == 0)
			{
				RStr = arr1;
			}
			else if (N == 1)
			{
				RStr = arr2;
			}
			else if (N == 2)
			{
				RStr = arr3;
			}
			else if (N == 3)
			{
				RStr = arr4;
			}

			return RStr;
		}

		/// <summary>
		/// Intensity 1 to 5 selects the patterns; any other value returns four zeros.
		/// </summary>
		int[] Get_RhytmicGroup(int Intensity)
		{
			int[] arr1 = { 1, 1, 3, 3 };
			int[] arr2 = { 1, 1, 2, 2 };
			int[] arr3 = { 1, 1, 2, 3 };

			int[] arr4 = { 3, 3, 4, 5 };
			int[] arr5 = { 3, 3, 4, 4 };

			int[] arr6 = { 6, 6, 6, 6 };
			int[] arr7 = { 7, 7, 7, 7 };
			int[] arr8 = { 1, 1, 3, 4 };

			int[] arr9 = new int[4];

			if (Intensity == 1)
			{
				if (rand.Next(0, 2) == 0)
				{
					arr9 = arr2;
				}
				else {
					arr9 = arr3;
				}
			}
			else if (Intensity == 2)
			{
				if (rand.Next(0, 2) == 0)
				{
					arr9 = arr5;
				}
				else {
					arr9 = arr4;
				}
			}
			else if (Intensity == 3)
			{
				if (rand.Next(0, 2) == 0)
				{
					arr9 = arr1;
				}
				else {
					arr9 = arr8;
				}
			}
			else if (Intensity == 4)
			{
				arr9 = arr6;
			}
			else if (Intensity == 5)
			{
				arr9 = arr7;
			}

			return arr9;
		}


		/// <summary>
		/// With labels {1,2,1,2}, bar 5 (pair 2, odd) skips bar 0 because its parity differs and
		/// returns 1.
		/// </summary>
		int Get_Rhytm_N(int N)
		{
			for (int i = 0; i < N; i++)
			{
				if (Rhytmic_Struct[i / 2] == Rhytmic_Struct[N / 2] && i % 2 == (N % 2))
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Rhytm is read as rows of two columns, so tact.Length/2 is the row count. Leading rows
		/// whose second column is 0 are skipped, and odd bars drop their final row, the reserved
		/// closing note. The first column of each remaining row is returned. At least one row must
		/// have a nonzero second column.
		/// </summary>
		int[] Get_Rhytm_from_Tact(int N)
		{
			int[] Rh;
			int[,] tact = Tacts[N].Rhytm;
			int K = 0;
			while (tact[K, 1] == 0)
			{
				K++;
			}

			int M = 0;
			if (N % 2 == 1)
			{
				M = 1;
			}
			Rh = new int[(tact.Length / 2) - M - K];
			for (int i = K; i < (tact.Length / 2) - M; i++)
			{
				Rh[i - K] = tact[i, 0];
			}

			return Rh;
		}

		/// <summary>
		/// Chord starts are evenly spaced with integer division: three chords give step 2 and
		/// starts {0,2,4}, one chord gives {0}.
		/// </summary>
		void Create_ChordRhytm()
		{
			ChordDist = new int[field.chord_per_tact];
			bool CorrectDist = true;
			do
			{
				CorrectDist = true;
				ChordDist[0] = 0;
				for (int i = 1; i < field.chord_per_tact; i++)
				{
					ChordDist[i] = ChordDist[i - 1] + 8 / field.chord_per_tact;
					if (ChordDist[i] > 7)
					{
						CorrectDist = false;
					}
					if (i > 0 && field.chord_per_tact > 1)
					{
						if (ChordDist[i] - ChordDist[i - 1] > 4)
						{
							CorrectDist = false;
						}
					}
				}
			} while (!CorrectDist);
		}

		/// <summary>
		/// One label per bar; a repeated label makes Get_Melody_N point back to the first bar that
		/// carries it.
		/// </summary>
		int[] Get_Melodic_str()
		{
			int N = rand.Next(0, 6);
			int[] arr1 = { 1, 1, 1, 1, 2, 2, 3, 3 };
			int[] arr2 = { 1, 2, 1, 2, 3, 3, 3, 4 };
			int[] arr3 = { 1, 2, 3, 4, 1, 2, 3, 4 };
			int[] arr4 = { 1, 1, 2, 2, 3, 3, 1, 1 };
			int[] arr5 = { 1, 2, 3, 4, 3, 5, 1, 2 };
			int[] arr6 = { 1, 2, 3, 4, 5, 5, 3, 3 };

			int[] Mel = new int[4];
			if (N == 0)
			{
				Mel = arr1;
			}
			else if (N == 1)
			{
				Mel = arr2;
			}
			else if (N == 2)
			{
				Mel = arr3;
			}
			else if (N == 3)
			{
				Mel = arr4;
			}
			else if (N == 4)
			{
				Mel = arr5;
			}
			else if (N == 5)
			{
				Mel = arr6;
			}

			return Mel;
		}



		/// <summary>
		/// Harmonic degree per bar; every pattern starts and ends on 1.
		/// </summary>
		int[] Get_Harmonic_str()
		{
			int N = rand.Next(0, 4);
			int[] arr1 = { 1, 1, 4, 5, 4, 4, 5, 1 };
			int[] arr3 = { 1, 5, 1, 5, 4, 4, 5, 1 };
			int[] arr4 = { 1, 4, 4, 4, 1, 4, 4, 1 };
			int[] arr5 = { 1, 4, 1, 5, 4, 1, 5, 1 };

			int[] Harm = new int[4];
			if (N == 0)
			{
				Harm = arr1;
			}
			else if (N == 1)
			{
				Harm = arr3;
			}
			else if (N == 2)
			{
				Harm = arr4;
			}
			else if (N == 3)
			{
				Harm = arr5;
			}

			return Harm;
		}

		void Get_Base_Type()
		{
			int N = rand.Next(0, 3);
			if (N == 0)
			{
				BaseNotes = "First_of_Tact";
			}
			else if (N == 1)
			{

				BaseNotes = "First_of_Quarter";
			}
			else if (N == 2)
			{

				BaseNotes = "First_of_Half";
			}
			else if (N == 3)
			{
				BaseNotes = "All";
			}

			PreTactBase = "Last";
		}

		int[] Freq_Diapasone(int N)
		{

			return new int[] { Lowest, Highest };
		}

		/// <summary>
		/// The chosen pattern is also kept in MelInterv.
		/// </summary>
		int[] Get_MelodicGroup()
		{
			int N = rand.Next(0, 5);
			int[] arr1 = { 1, 2, 2, 3 };
			int[] arr2 = { 0, 1, 1, 2 };
			int[] arr4 = { 0, 3, 5, 7 };
			int[] arr5 = { 0, 1, 2, 3 };
			int[] arr6 = { 1, 1, 3, 5 };

			int[] MelGr = new int[4];
			if (N == 0)
			{
				 MelGr = arr1;
			}
			else if (N == 1)
			{

				MelGr = arr2;
			}
			else if (N == 2)
			{

				MelGr = arr4;
			}
			else if (N == 3)
			{
				MelGr = arr5;
			}
			else if (N == 4)
			{
				MelGr = arr6;
			}

			MelInterv = MelGr;

			return MelGr;
		}

		/// <summary>
		/// With labels {1,1,2,2,3,3,1,1}, bar 6 returns 0 and bar 3 returns 2.
		/// </summary>
		public int Get_Melody_N(int N)
		{
			for (int i = 0; i < N; i++)
			{
				if (Melodic_Struct[i] == Melodic_Struct[N])
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the bar's grades without its first LPreTact entries, the lead-in notes.
		/// </summary>
		int[] Get_Grades(int N)
		{
			int[] Grds = new int[Tacts[N].Grade.Length - Tacts[N].LPreTact];
			for (int i = 0; i < Grds.Length; i++)
			{
				Grds[i] = Tacts[N].Grade[i + Tacts[N].LPreTact];
			}

			return Grds;
		}

		string Get_Jump_Type()
		{
			if (rand.Next(0, 2) == 0)
			{
				return "Strong-Weak";
			}

			return "Weak-Strong";
		}

		/// <summary>
		/// Entry k/2 goes to odd bar k, so bars 1 and 5 receive "Half".
		/// </summary>
		string[] Get_Cadances()
		{
			string[] Cads = new string[4];
			if (rand.Next(0, 1) == 0)
			{
				Cads[3] = "FullIdeal";
				Cads[1] = "FullNonIdeal";
			}
			Cads[0] = "Half";
			Cads[2] = "Half";

			return Cads;
		}


		/// <summary>
		/// With qT 4 all 16 entries are set. A smaller qT makes the array longer, and indices past
		/// 15 stay 0.
		/// </summary>
		public void Get_Tembral_Structure()
		{
			TembreStruct = new int[64 / qT];
			for (int i = 0; i < TembreStruct.Length; i++)
			{
				if (i == 0)
				{
					TembreStruct[i] = 0;
				}
				else if (i == 1)
				{
					TembreStruct[i] = 1;
				}
				else if (i == 2)
				{
					TembreStruct[i] = 2;
				}
				else if (i == 3)
				{
					TembreStruct[i] = 0;
				}
				else if (i == 4)
				{
					TembreStruct[i] = 0;
				}
				else if (i == 5)
				{
					TembreStruct[i] = 1;
				}
				else if (i == 6)
				{
					TembreStruct[i] = 2;
				}
				else if (i == 7)
				{
					TembreStruct[i] = 0;
				}
				else if (i == 8)
				{
					TembreStruct[i] = 2;
				}
				else if (i == 9)
				{
					TembreStruct[i] = 0;
				}
				else if (i == 10)
				{
					TembreStruct[i] = 2;
				}
				else if (i == 11)
				{
					TembreStruct[i] = 0;
				}
				else if (i == 12)
				{
					TembreStruct[i] = 0;
				}
				else if (i == 13)
				{
					TembreStruct[i] = 1;
				}
				else if (i == 14)
				{
					TembreStruct[i] = 0;
				}
				else if (i == 15)
				{
					TembreStruct[i] = 1;
				}
			}
		}

		/// <summary>
		/// A one-element PreTact maps to {1,1}, a two-element one to {2}; any other length gives an
		/// empty array.
		/// </summary>
		int[] Get_Harm_Pretact()
		{
			int[] Hr = new int[0];

			if (PreTact.Length == 1)
			{
				Hr = new int[2];
				Hr[0] = 1;
				Hr[1] = 1;
			}
			else if (PreTact.Length == 2)
			{
				Hr = new int[1];
				Hr[0] = 2;
			}

			return Hr;
		}

		int[] Harm_Rhytmic(int RGroup)
		{
			int[] arr1 = { 2, 4 };
			int[] arr2 = { 1, 4 };
			int[] arr3 = { 1, 2, 4 };

			return arr1;
		}

		/// <summary>
		/// Copies the grades, then from index 2 drops a grade by 7 when it equals the previous
		/// grade and exceeds 7. The check uses the already changed previous value: {1,3,10,10,10}
		/// becomes {1,3,10,3,10}.
		/// </summary>
		int[] Modify_Chord(int[] Grades)
		{
			int[] NewGrades = new int[Grades.Length];
			for (int i = 0; i < Grades.Length; i++)
			{
				NewGrades[i] = Grades[i];
			}
			for (int i = 2; i < Grades.Length; i++)
			{
				if (NewGrades[i] == NewGrades[i - 1] && NewGrades[i] > 7)
				{
					NewGrades[i] -= 7;
				}
			}

			return NewGrades;
		}
	}
}
