/*
 * Turns the melody, chord and rhythm data held by field into a 22050 Hz stereo 16-bit PCM stream
 * for six parts: part 0 melody, parts 1 to 3 chord voices, part 4 bass and part 5 drums.
 * Initialize_Single_Notes flattens grades and chords, then Initialize_buffers opens the AudioTrack
 * and loads WAV samples per part and grade into AudioBy. Play_Automatic starts a loop thread that
 * builds an onset and volume grid for each 32-cell tact with Construct_mesh and mixes sample
 * slices into streamer, carrying sounding notes across slices through end_pos and end_rel.
 * Apply_Effect and Switch_Instrument change grids and samples while it runs, handing off through
 * change_instr.
 */
using System;
using System.IO;
using System.Diagnostics;
using CocosSharp;
using Android.Media;

namespace AutoMusic
{
	/// <summary>
	/// Keeps all playback state in instance fields shared by the caller's thread, the play loop
	/// thread and instrument-loading threads; game must be assigned before Initialize_buffers,
	/// because sample loading opens its assets.
	/// </summary>
	public class Player
	{
		Field field;
		public MainActivity game;

		public Player(Field _field)
		{
			field = _field;
		}

		public System.Random rand = new System.Random();
		/// <summary>
		/// Asks field to recompute every tact of every melody, 8 tacts each, passing 0 as the last
		/// argument in all calls.
		/// </summary>
		public void Calculate_Notes()
		{
			for (int pel = 0; pel < field.Nmelodies; ++pel)
			{
				for (int Nrhy = 0; Nrhy < 8; Nrhy++)
				{
					field.Tact_Changed(pel, Nrhy, 0);
				}
			}
		}

		/// <summary>
		/// Melody grades of all melodies laid end to end, one entry per note; the fixed length of
		/// 200 caps the total note count.
		/// </summary>
		public int[] Gradeseq;
		/// <summary>
		/// Chord grades indexed [voice][slot], with three voices and one slot per chord position:
		/// slot = melody*8*chord_per_tact + tact*chord_per_tact + chord within the tact.
		/// </summary>
		public int[][] ChordSeq;
		public int maxNote, maxChord;

		public int[] Mel_start; //начало каждой мелодии

		/// <summary>
		/// MelodyDistances[n] is the running sum of twice the first rhythm value of every earlier
		/// note, so entry 0 is 0 and entry T+1 is written when note T is read.
		/// </summary>
		public int[] MelodyDistances;

		public int Tsize = 8;
		/// <summary>
		/// These start at {99, 0}, so the first grade seen replaces both bounds; index 0 holds the
		/// lowest grade and index 1 the highest. RhytmLimits tracks chord grades the same way.
		/// </summary>
		public int[] MelodyLimits = new int[] { 99, 0 };
		public int[] RhytmLimits = new int[] { 99, 0 };

		public const int maxDrums = 5; //Количество звуков в палочке барабанных звуков
		/// <summary>
		/// Number of parts: 0 melody, 1 to 3 chord voices, 4 bass, 5 drums, matching the branches
		/// of Parallel_Play.
		/// </summary>
		public const int Nelems = 6;

		/// <summary>
		/// Length of one grid cell in milliseconds; Parallel_Play moves to the next cell once the
		/// accumulated time would pass it, and release lengths of non-drum parts are capped to it.
		/// </summary>
		public int hum_dur;
		public float t_self = 0;
		/// <summary>
		/// Index into Gradeseq of each tact's first note, one entry per tact across all melodies;
		/// with nr entries, at most two melodies of 8 tacts fit.
		/// </summary>
		public int[] TactStart = new int[nr];
		/// <summary>
		/// Walks melodies and their 8 tacts in order, appending each note grade to Gradeseq at a
		/// running index T, recording where each melody and tact starts, and copying three chord
		/// voices per chord slot into ChordSeq. Grade ranges widen as it goes. It must run after
		/// field.AuxPeriod is filled and before playback reads Gradeseq, TactStart or ChordSeq.
		/// </summary>
		public void Initialize_Single_Notes()
		{
			Gradeseq = new int[200];
			MelodyDistances = new int[200];
			//Взятие осей из модулей автомузыки в одномерный массив
			maxChord = field.Nmelodies * 8 * field.chord_per_tact;
			// maxChord is the number of chord slots per voice: 2 melodies * 8 tacts * 2 chords per
			// tact give 32.
			ChordSeq = new int[3][];
			for (int i = 0; i < 3; i++)
			{
				ChordSeq[i] = new int[maxChord];
			}

			Mel_start = new int[2];
			int T = 0;
			MelodyDistances[0] = 0;
			for (int pel = 0; pel < field.Nmelodies; pel++)
			{
				Mel_start[pel] = T;
				for (int k = 0; k < 8; k++)
				{
					// Recorded before the tact's notes are appended, so TactStart[t+1] -
					// TactStart[t] is the note count of tact t, which Nmel_from_K relies on.
					TactStart[pel * 8 + k] = T;
					for (int Nrhy = 0; Nrhy < field.AuxPeriod[pel].Tacts[k].Grade.Length; Nrhy++)
					{
						Gradeseq[T] = field.AuxPeriod[pel].Tacts[k].Grade[Nrhy];
						if (Gradeseq[T] < MelodyLimits[0])
							MelodyLimits[0] = Gradeseq[T];
						if (Gradeseq[T] > MelodyLimits[1])
							MelodyLimits[1] = Gradeseq[T];
						MelodyDistances[T + 1] = MelodyDistances[T] + field.AuxPeriod[pel].Tacts[k].Rhytm[Nrhy, 0] * 2;
						T++;
					}
					for (int kc = 0; kc < field.chord_per_tact; kc++)
					{
						for (int i = 0; i < 3; i++)
						{
							// Chord slot kc reads mesh column kc*8/chord_per_tact, spreading the
							// slots evenly over 8 columns: with 2 chords per tact, columns 0 and
							// 4. Entries 1 to 3 of that column become voices 0 to 2; entry 0 is
							// not copied.
							ChordSeq[i][pel * 8 * field.chord_per_tact + k * field.chord_per_tact + kc] = field.AuxPeriod[pel].MeshChordGrades[k][kc * 8 / field.chord_per_tact][i + 1];
							if (ChordSeq[i][pel * 8 * field.chord_per_tact + k * field.chord_per_tact + kc] < RhytmLimits[0])
								RhytmLimits[0] = ChordSeq[i][pel * 8 * field.chord_per_tact + k * field.chord_per_tact + kc];
							if (ChordSeq[i][pel * 8 * field.chord_per_tact + k * field.chord_per_tact + kc] > RhytmLimits[1])
								RhytmLimits[1] = ChordSeq[i][pel * 8 * field.chord_per_tact + k * field.chord_per_tact + kc];
						}
					}
				}
			}
			// maxNote is the index of the last note, not the count; Nmel_from_K uses maxNote+1 as
			// the end of the last tact.
			maxNote = T - 1;
			MelodyLimits[1] += 5; //Расширение диапазона звуков
			RhytmLimits[1] += 5;
		}

		/// <summary>
		/// Decoded samples per [part, grade], or [5, drum kind] for drums, each holding 16-bit
		/// stereo PCM with the WAV header skipped. AudioLoading is the staging copy filled while an
		/// instrument is swapped.
		/// </summary>
		public Byte[,][] AudioBy;
		public Byte[,][] AudioLoading;
		public string[] Instr_names;
		public GInstrument[] Instruments;
		public GInstrument[] InstrumentsLoading;

		/// <summary>
		/// Nrhy is recomputed by the melody part and reused by the chord and bass parts in the same
		/// pass.
		/// </summary>
		public int Nmel;
		public int Nrhy;

		private int tact;

		/// <summary>
		/// Allocates the per-part buffers and flags, opens the AudioTrack, resets the sustain state
		/// and grid, then loads every sample through LoadSounds. change_instr starts true for every
		/// part, so LoadInstruments loads all of them.
		/// </summary>
		public void Initialize_buffers()
		{
			AudioBy = new Byte[Nelems, maxByte][];
			AudioLoading = new Byte[Nelems, maxByte][];
			change_instr = new Boolean[Nelems];
			switch_instr = new Boolean[Nelems];
			for (int i = 0; i < Nelems; i++)
			{
				change_instr[i] = true;
				switch_instr[i] = false;
				attacks[i] = 1.0f;
				vols[i] = 1.0f;
			}
			change_intens = true;
			Instr_names = new string[Nelems];
			Instruments = new GInstrument[Nelems];
			InstrumentsLoading = new GInstrument[Nelems];

			// frSize is the number of bytes mixed per loop pass. At 22050 frames per second, 2
			// channels and 2 bytes per sample, one millisecond is 88.2 bytes, so with qdur 8:
			// (int)(8*88.2/4 + 160) = 336 frames, times 4 gives 1344 bytes; Nstream is then 2688
			// and streamer 5376 bytes.
			frSize = ((int)(qdur * 88.2 / 4d + 160)) * 4;
			Nstream = 2 * frSize;
			sBuf = 4 * frSize;
			audioTrack = new AudioTrack(Android.Media.Stream.Music, 22050, ChannelOut.Stereo, Android.Media.Encoding.Pcm16bit, Nstream, AudioTrackMode.Stream);
			audioTrack.SetVolume(1.0f);
			streamer = new Byte[sBuf];
			max_len = new int[max_dur.Length];
			for (int i = 0; i < max_dur.Length; i++)
			{
				// For a max_dur of 16 and dur_high 212: 16*88.2*212/4 = 74793.6, truncated to
				// 74793 frames, so 299172 bytes.
				max_len[i] = ((int)(max_dur[i] * 88.2 * dur_high / 4d)) * 4; //Максимальная длина затухания
			}

			for (int i = 0; i < 3; i++)
			{
				ChordPlay[i] = new int[3];
				ChordNext[i] = new int[3];
			}
			// end_pos has 2 columns, so Length/2 is its row count; -1 marks that no note is
			// sounding for that row and channel.
			for (int i = 0; i < end_pos.Length / 2; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					end_pos[i, j] = -1;
				}
			}
			for (int Nelem = 0; Nelem < Nelems; Nelem++)
			{
				for (int Nrhy = 0; Nrhy < nr; Nrhy++)
				{
					for (int Nq = 0; Nq < nq; Nq++)
					{
						qTail[Nelem, Nrhy, Nq] = 0;
						qVol[Nelem, Nrhy, Nq] = 0;
						qInstr[Nelem, Nrhy, Nq] = Nelem; //Каждый инструмент по умолчанию внутренний
					}
				}
			}

			// LoadSounds also builds the field's parties and first chords, so it needs Instruments
			// and the grid arrays allocated above.
			LoadSounds();
		}
		/// <summary>
		/// Number of grade slots per part in AudioBy; any grade used as an index must stay below
		/// this.
		/// </summary>
		int maxByte = 60;
		public int Nrhy_prev = -1;
		public float[] vol_curr = { 0.85f, 0.36f, 0.36f, 0.65f, 0.85f, 0.85f };
		public float total_vol = 0.85f;
		public float[] max_dur = { 16f, 16f, 16f, 18f, 16f, 12f, }; //В четвертях
		public int[] curr_dur = new int[Nelems];
		/// <summary>
		/// Scaled by 88.2 and rounded down to whole 4-byte frames before it is passed to
		/// Add_Envelope.
		/// </summary>
		public int silence_end = 200;
		public int dur_high = 212;
		public int qdur = 8; //В миллисекундах
		/// <summary>
		/// Voice counts read by Prepare_Chord at index Nchord+1: chord row 0 gets 2 voices, row 1
		/// gets 3 and row 2 gets 1.
		/// </summary>
		public int[] depths = { -1, 2, 3, 1 };
		public int[] Rh_orient = { 1, 0 };
		public int[] Rh_orient_next = { 1, 0 };
		/// <summary>
		/// Runs Change_Instrument on a new Java thread, so the file reads and the wait on the play
		/// loop do not block the caller.
		/// </summary>
		public void Switch_Instrument(int Nelem, int Ninstr)
		{
			new Java.Lang.Thread(() => {
				Change_Instrument(Nelem, Ninstr);
			}).Start();
		}
		public string[,] ChosenInstr = new string[5, 4];
		int[][] ChordPlay = new int[3][];
		int[][] ChordNext = new int[3][];
		/// <summary>
		/// Does nothing if Ninstr is already the part's choice. Otherwise it loads the new
		/// instrument's samples into AudioLoading, raises change_instr and waits until the play
		/// loop clears it at a cell boundary, then copies the staged samples into AudioBy.
		/// </summary>
		public void Change_Instrument(int Nelem, int Ninstr)
		{

			if (InstrNum[Nelem] != Ninstr)
			{
				InstrNum[Nelem] = Ninstr;
				GInstrument NewInstrument = new GInstrument(InstrSuggest[Nelem, Ninstr], Nelem);
				int Nnote;
				Byte[] read_buf_new;

				int maxDurN = ((int)((dur_high * max_dur[Nelem]) * 88.2 / 4d)) * 4;
				read_buf_new = new Byte[maxDurN];
				int[] extrems = new int[2];
				// Grade range from the instrument's octave range: octave o covers grades 7(o-1)+1
				// to 7o, so {3, 5} gives 15 to 36, the upper bound being the first grade of the
				// next octave.
				extrems[0] = 7 * (NewInstrument.oct_diapasone[0] - 1) + 1;
				extrems[1] = 1 + 7 * NewInstrument.oct_diapasone[1];

				if (Nelem == 4) //contrabass
				{
					// Part 4 loads from grade 1 upward, whatever its octave range.
					extrems[0] = 1;
				}
				for (Nnote = System.Math.Max(0, extrems[0]); Nnote <= extrems[1]; Nnote++)
				{
					string mus_grade = Name_from_Grade(Nnote);
					System.IO.Stream instr_s = game.Assets.Open("Content/Sounds/" + NewInstrument.Instr_name + "/" + mus_grade + ".wav");
					// The first 44 bytes, the size of a canonical WAV header, are read and then
					// overwritten by the next read, which starts again at offset 0.
					instr_s.Read(read_buf_new, 0, 44);
					long n_read = instr_s.Read(read_buf_new, 0, maxDurN);
					instr_s.Close();
					n_read = System.Math.Min(n_read, maxDurN);
					// Truncated to a whole number of 4-byte stereo frames.
					n_read = ((int)n_read / 4) * 4;

					AudioLoading[Nelem, Nnote] = new Byte[n_read];
					byte[] hlp_arr = new Byte[n_read];
					Buffer.BlockCopy(read_buf_new, 0, hlp_arr, 0, (int)n_read);
					AudioLoading[Nelem, Nnote] = YaMath.Add_Envelope(hlp_arr, 0 * 4, (int)(silence_end * 88.2 / 4) * 4, total_vol * NewInstrument.volume, 0);
				}
				// Handshake with Parallel_Play: the flag stays true until the loop clears it at
				// its next cell boundary, and meanwhile Instruments and Instr_names are set again
				// on every 3 ms pass.
				change_instr[Nelem] = true;
				while (change_instr[Nelem])
				{
					Java.Lang.Thread.Sleep(3);
					Instruments[Nelem] = new GInstrument(InstrSuggest[Nelem, Ninstr], Nelem);
					Instr_names[Nelem] = Instruments[Nelem].Instr_name;
				}
				// Only grades with a staged sample are copied, so slots outside the new range keep
				// their earlier samples.
				for (Nnote = System.Math.Max(0, extrems[0]); Nnote <= extrems[1]; Nnote++)
				{
					if (AudioLoading[Nelem, Nnote] != null)
					{
						AudioBy[Nelem, Nnote] = new Byte[AudioLoading[Nelem, Nnote].Length];
						Buffer.BlockCopy(AudioLoading[Nelem, Nnote], 0, AudioBy[Nelem, Nnote], 0, AudioLoading[Nelem, Nnote].Length);
					}
				}
				change_instr[Nelem] = false;
			}
		}
		/// <summary>
		/// Staging half of a two-step swap: reads the samples of InstrumentsLoading[Nelem] for
		/// every grade between the part's stored limits into AudioLoading. Each file is chosen
		/// through Fix_Grade but stored at the unfolded grade. It then sets switch_instr so
		/// ChangeInstrument can install them. Here the read limit is rounded to 8 bytes, the read
		/// length is not rounded, and no envelope is applied.
		/// </summary>
		void PrepareInstrument(int Nelem)
		{
			Byte[] read_buf_new;
			long n_read;
			int maxDurN = ((int)((dur_high * max_dur[Nelem]) * 88.2 / 8)) * 8;
			read_buf_new = new Byte[maxDurN];
			int[] extrems;
			if (Nelem == 0)
				extrems = field.player.MelodyLimits;
			else
				extrems = field.player.RhytmLimits;
			for (int Nnote = extrems[0]; Nnote <= extrems[1]; Nnote++)
			{
				int arr_Nnote = field.player.Fix_Grade(Nnote, Nelem);
				string mus_grade = field.player.Name_from_Grade(arr_Nnote);
				System.IO.Stream instr_s = game.Assets.Open("Content/Sounds/" + InstrumentsLoading[Nelem].Instr_name + "/" + mus_grade + ".wav");
				instr_s.Read(read_buf_new, 0, 44);
				n_read = instr_s.Read(read_buf_new, 0, maxDurN);
				instr_s.Close();
				n_read = Math.Min(n_read, maxDurN);

				AudioLoading[Nelem, Nnote] = new Byte[n_read];
				Buffer.BlockCopy(read_buf_new, 0, AudioLoading[Nelem, Nnote], 0, AudioLoading[Nelem, Nnote].Length);
			}
			change_instr[Nelem] = false;
			switch_instr[Nelem] = true;
		}
		/// <summary>
		/// Second half of the swap: replaces every AudioBy slot of the part with a copy of its
		/// staged sample, leaving null where none was staged. It then empties AudioLoading and
		/// installs InstrumentsLoading[Nelem].
		/// </summary>
		void ChangeInstrument(int Nelem)
		{
			for (int Nnote = 0; Nnote < maxByte; Nnote++)
			{
				AudioBy[Nelem, Nnote] = null;
				if (AudioLoading[Nelem, Nnote] != null)
				{
					AudioBy[Nelem, Nnote] = new Byte[AudioLoading[Nelem, Nnote].Length];
					Buffer.BlockCopy(AudioLoading[Nelem, Nnote], 0, AudioBy[Nelem, Nnote], 0, AudioLoading[Nelem, Nnote].Length);
				}
				AudioLoading[Nelem, Nnote] = null;
			}
			Instruments[Nelem] = InstrumentsLoading[Nelem];
			switch_instr[Nelem] = false;
		}
		public string[,] InstrSuggest = new string[6, 4]; //Строки - возможные инструменты, столбцы - варианты
		/// <summary>
		/// Fills the suggestion table and the default instrument of each part, then loads their
		/// samples. It resets intensity and grid multipliers for all 16 tacts, has field build its
		/// parties for tact 0, and prepares the first chord of each chord part from slot 0.
		/// </summary>
		void LoadSounds()
		{
			InstrSuggest[0, 0] = "Piano_1-8"; InstrSuggest[0, 1] = "Violin_vib_3-5"; InstrSuggest[0, 2] = "Sax_vib_3-6"; InstrSuggest[0, 3] = "Sax_vib_3-6";
			InstrSuggest[1, 0] = "Piano_1-8"; InstrSuggest[1, 1] = "Violin_vib_3-5"; InstrSuggest[1, 2] = "Cello_3-5"; InstrSuggest[1, 3] = "Vocal/ooo_1-4";
			InstrSuggest[2, 0] = "Piano_1-8"; InstrSuggest[2, 1] = "Violin_vib_3-5"; InstrSuggest[2, 2] = "Cello_3-5"; InstrSuggest[2, 3] = "Vocal/uuu_1-4";
			InstrSuggest[3, 0] = "Violin_vib_3-5"; InstrSuggest[3, 1] = "Cello_3-5"; InstrSuggest[3, 2] = "Trumpet_vib_3-5"; InstrSuggest[3, 3] = "Vocal/uuu_1-4";
			InstrSuggest[4, 0] = "Contrabass_1-4"; InstrSuggest[4, 1] = "BassSlap_1-3";
			Instr_names = new string[Nelems];
			// Part 5's name is not used for loading; LoadInstruments reads drums from the Dark1
			// folder.
			Instr_names[0] = "Piano_1-8"; Instr_names[1] = "Piano_1-8"; Instr_names[2] = "Piano_1-8"; Instr_names[3] = "Cello_3-5"; Instr_names[4] = "BassSlap_1-3"; Instr_names[5] = "Drums";
			for (int k = 0; k < Nelems; k++)
			{
				Instruments[k] = new GInstrument(Instr_names[k], k);
				InstrumentsLoading[k] = new GInstrument(Instr_names[k], k);
			}
			LoadInstruments();
			for (int Nelem = 0; Nelem < Nelems; Nelem++)
			{
				// Parts 3 and 4 start on their second suggestion (Cello, BassSlap).
				InstrNum[Nelem] = (Nelem == 3 || Nelem == 4) ? 1 : 0;
				field.Intensity[Nelem] = 0;
				for (int i = 0; i < nr; i++)
				{
					MeshMult[Nelem, i] = 1;
					MeshIntens[Nelem, i] = 0;
				}
			}
			field.Create_Parties();
			field.Change_Parties(0, 0);
			// Chord parts are 1 to 3 and use ChordNext rows 0 to 2; slot 0 is the first chord of
			// the piece.
			for (int ich = 1; ich < 4; ich++)
			{
				Prepare_Chord(ich, 0, ich - 1);
				Renew_Chords(ich);
			}
		}
		/// <summary>
		/// Loads samples for every part whose change_instr flag is set, then clears the flag. Parts
		/// 0 to 4 read one WAV per grade across the instrument's octave range, and part 5 reads one
		/// file for each of the maxDrums drum kinds.
		/// </summary>
		void LoadInstruments()
		{
			Byte[] read_buf;
			long n_read;
			int maxDurN = 0;
			for (int Nelem = 0; Nelem < 5; Nelem++)
			{
				if (change_instr[Nelem])
				{
					maxDurN = ((int)((dur_high * max_dur[Nelem]) * 88.2 / 4d)) * 4;
					read_buf = new Byte[maxDurN];
					int[] extrems;
					if (Nelem == 0)
						extrems = MelodyLimits;
					else
						extrems = RhytmLimits;
					// extrems is the same array as MelodyLimits or RhytmLimits, so these writes
					// replace the stored limits; parts 1 to 4 each write RhytmLimits in turn,
					// leaving part 4's range there.
					extrems[0] = 7 * (Instruments[Nelem].oct_diapasone[0] - 1) + 1;
					extrems[1] = 1 + 7 * Instruments[Nelem].oct_diapasone[1];
					for (int Nnote = System.Math.Max(0, extrems[0]); Nnote <= extrems[1]; Nnote++)
					{
						string mus_grade = Name_from_Grade(Nnote);
						System.IO.Stream instr_s = game.Assets.Open("Content/Sounds/" + Instr_names[Nelem] + "/" + mus_grade + ".wav");
						instr_s.Read(read_buf, 0, 44);
						n_read = instr_s.Read(read_buf, 0, maxDurN);
						instr_s.Close();
						n_read = ((int)System.Math.Min(n_read, maxDurN) / 4) * 4;

						AudioBy[Nelem, Nnote] = new Byte[n_read];
						byte[] hlp_arr = new Byte[n_read];
						Buffer.BlockCopy(read_buf, 0, hlp_arr, 0, (int)n_read);
						AudioBy[Nelem, Nnote] = YaMath.Add_Envelope(hlp_arr, 0 * 4, (int)(silence_end * 88.2 / 4) * 4, total_vol * Instruments[Nelem].volume, 0);
					}
					change_instr[Nelem] = false;
				}
			}
			for (int Nelem = 5; Nelem < Nelems; Nelem++)
			{
				if (change_instr[Nelem])
				{
					// For drums the frame count is multiplied by 8 rather than 4: a max_dur of 12
					// gives 56095 frames and 448760 bytes, about twice a melodic part with the
					// same max_dur.
					maxDurN = ((int)((dur_high * max_dur[Nelem]) * 88.2 / 4d)) * 8;
					string[] drum_names = { "Kick", "Snare", "Hat", "Ride", "Metro", "medium1", "Crash", "Clap" };
					int[] drum_files = { 5, 6, 3, 1, 1, 1, 1, 1, 1, 1 };
					float[] drum_vols = { 0.99f, 0.42f, 0.99f, 0.37f, 0.52f, 0.62f, 0.99f, 0.99f };
					// Only the first maxDrums entries of each table are used: Kick, Snare, Hat,
					// Ride and Metro, with file numbers 5, 6, 3, 1 and 1.
					for (int Ndrum = 0; Ndrum < maxDrums; Ndrum++)
					{
						read_buf = new Byte[maxDurN];
						string file_num = drum_files[Ndrum].ToString();
						System.IO.Stream drum_s = game.Assets.Open("Content/Sounds/Dark1/" + drum_names[Ndrum] + "/" + file_num + ".wav");
						drum_s.Read(read_buf, 0, 44);
						n_read = drum_s.Read(read_buf, 0, maxDurN);
						drum_s.Close();
						AudioBy[Nelem, Ndrum] = new Byte[n_read];
						AudioBy[Nelem, Ndrum] = YaMath.Add_Envelope(read_buf, 441, 8820, total_vol * drum_vols[Ndrum], 0);
					}
					change_instr[Nelem] = false;
				}
			}
		}
		int frSize;
		int Nstream, sBuf;
		Byte[] streamer;
		int Kmel;
		int bass_prev, mel_prev;

		const int nq = 32; //Количество зерен в дочке
		const int nr = 16; //Количество тактов в одной ячейке в 32h
		AudioTrack audioTrack;
		//Наборы для каждого аккомпанементатора
		int[,] end_rel = new int[11, 2];
		/// <summary>
		/// Rows are parts, plus rows 6 to 8 for extra drum kinds, and columns are channels. end_pos
		/// is the byte offset reached in the sounding sample, or -1 when nothing sounds. end_rel is
		/// the offset where release began, or -1 when none has. end_vol is the volume last used.
		/// </summary>
		int[,] end_pos = new int[11, 2];
		float[,] start_vol = new float[11, 2];
		float[,] end_vol = new float[11, 2];

		int end_mel = -1, end_bass = -1; //Последние (затянувшиеся) ноты
		/// <summary>
		/// Chord last started by each chord part, reused while its sustain continues in later
		/// passes.
		/// </summary>
		int[][] end_chord = new int[3][];
		public int[] next_chord = new int[4]; //Набор следующих нот для текущего такта

		int[,] MeshMult = new int[Nelems, nr];
		int[,] MeshIntens = new int[Nelems, nr];
		/// <summary>
		/// Onset grid per [part, tact, cell]: 0 means no onset, 1 an onset for parts 0 to 4, and 5
		/// or 6 a drum onset whose value minus 5 selects the drum sample.
		/// </summary>
		int[,,] qTail = new int[Nelems, nr, nq];
		/// <summary>
		/// Volume per cell, multiplied by vol_curr and vols when a note starts.
		/// </summary>
		float[,,] qVol = new float[Nelems, nr, nq];
		int[,,] qInstr = new int[Nelems, nr, nq];
		float[] attacks = new float[Nelems];
		float[] vols = new float[Nelems];
		int[] max_len;
		int[] InstrNum = new int[Nelems];
		const int nv = 2;
		/// <summary>
		/// With nv at 2, the mixing loop in Parallel_Play runs only channel 0, because it stops at
		/// nv-1.
		/// </summary>
		AudioTrack[,] handTr = new AudioTrack[2, nv];
		int[] nbufs = new int[nv];
		double[,] decay_rate = new double[2, 2];
		float[,] hand_vol = new float[2, 2];
		public int gradeshift = 0;
		public bool chorus;

		/// <summary>
		/// Endless mixing loop run on its own thread. Each pass writes the slice mixed in the
		/// previous pass, clears the buffer, and moves to the next cell once hum_dur has elapsed.
		/// It then mixes continuing and new notes into the slice, asks the UI thread to redraw, and
		/// sleeps out the rest of qdur.
		/// </summary>
		void Parallel_Play(int rank)
		{
			Stopwatch SW = new Stopwatch();
			// With k at 15 and ktt at nr-2, the first boundary moves k to 16. Only after cells 16
			// to 31 does k wrap, ktt become 15 and tact 15 get its grid; until then qTail is still
			// zero from Initialize_buffers. Tacts then run 15, 0, 1 and onward.
			int k = 15, kt = 463, ktt = nr - 2, cycles = 0;
			audioTrack.Play();
			Nmel = -1;
			Kmel = -1;
			// Starting at hum_dur makes the first pass take a cell boundary.
			double t_since_cell = hum_dur;
			while (true)
			{
				// Sends the frSize bytes mixed in the previous pass before all sBuf bytes are
				// cleared for this one.
				audioTrack.Write(streamer, 0, this.frSize);
				for (int ij = 0; ij < sBuf; ij++)
				{
					streamer[ij] = 0;
				}
				if (kt == -1)
				{
					while (!game.can_play)
					System.Threading.Thread.Sleep(5);
				}
				if (t_since_cell + qdur > hum_dur || kt == -1)
				{
					kt++;
					if (++k % nq == 0)
					{
						ktt++;
						tact = ktt % nr;
						k = 0;
						Kmel++;
						Construct_mesh(tact);
					}
					// With a hum_dur of 100 and qdur 8, the boundary comes when the value is 96
					// and the new value is 100 - 96 = 4, below qdur, so notes start in this pass.
					t_since_cell = hum_dur - t_since_cell;
					t_since_cell = System.Math.Max(0, t_since_cell);
					cycles = 0;
					for (int Nelem = 0; Nelem < Nelems; Nelem++)
					{
						// Clearing the flag releases any Change_Instrument that is waiting on it.
						if (change_instr[Nelem]) change_instr[Nelem] = false;
					}
				}
				//С замером времени.
				int k_big = (k + 1) % nq;
				for (int ch = 0; ch < (nv - 1); ch++)
				{
					for (int Nelem = 0; Nelem < Nelems; Nelem++)
					{
						int rel_hlp = Instruments[Nelem].release;
						int rl_hlp = 0;
						// Starting volume for a note that begins in this cell.
						float vol_hlp = qVol[Nelem, tact, k] * vol_curr[Nelem] * vols[Nelem];
						//Существующие затянувшиеся ноты мелодистов
						if (Nelem == 5) //Dark1
						{
							// Drums keep separate sustain rows 5 to 8, one for each of drum
							// samples 0 to 3.
							for (int j = 0; j < 4; j++)
							{
								if (end_pos[Nelem + j, ch] != -1)
								{
									if (end_pos[Nelem, ch] >= max_len[Nelem] - frSize - len(Instruments[Nelem].release) || qTail[Nelem, tact, k] == Nelem + j)
										if (end_rel[Nelem, ch] == -1)
											rl_hlp = end_pos[Nelem, ch] + frSize;
									Add_Note_to_Stream(AudioBy[5, j], ch, end_pos[Nelem + j, ch] + frSize, Nelem + j, frSize, 0, 100, end_vol[Nelem, ch], rl_hlp);
								}
							}
						}
						else if (end_pos[Nelem, ch] != -1)
						{
							int i = Nelem;
							if (Nelem == 0)
							{
								if (end_rel[Nelem, ch] == -1)
									if (qTail[Nelem, tact, k] < 0 || end_pos[Nelem, ch] >= max_len[i] - frSize - len(Instruments[i].release))
									rl_hlp = end_pos[Nelem, ch] + frSize;
								// A continuing melody note resumes frSize bytes past where the
								// last pass stopped, using end_mel, the grade of the last melody
								// note started. Release begins when the cell's onset is negative
								// or the note nears max_len less one slice and the release length.
								Add_Note_to_Stream(AudioBy[i, end_mel], ch, end_pos[Nelem, ch] + frSize, Nelem, frSize, (int)(attacks[Nelem] * Instruments[i].attack), rel_hlp, end_vol[Nelem, ch], rl_hlp);
							}
							else if (Nelem == 4)
							{
								if (end_rel[Nelem, ch] == -1)
									if (qTail[Nelem, tact, k] < 0 || end_pos[Nelem, ch] >= max_len[Nelem] - frSize - len(Instruments[Nelem].release))
									rl_hlp = end_pos[Nelem, ch] + frSize;
								Add_Note_to_Stream(AudioBy[i, end_bass], ch, end_pos[Nelem, ch] + frSize, Nelem, frSize, (int)(attacks[Nelem] * Instruments[i].attack), rel_hlp, end_vol[Nelem, ch], rl_hlp);
							}
							else
							{
								bool F = qTail[Nelem, tact, k_big] == 0 && Nelem == 3 && kt > 0 || qTail[Nelem, tact, k_big] != 0;
								if (end_rel[Nelem, ch] == -1)
									if (qTail[Nelem, tact, k] < 0 || end_pos[Nelem, ch] >= max_len[i] - frSize - len(Instruments[i].release))
									rl_hlp = end_pos[Nelem, ch] + frSize;
								Add_Chord_to_Stream(end_chord[Nelem - 1], ch, end_pos[Nelem, ch] + frSize, Nelem, i, frSize, (int)(attacks[Nelem] * Instruments[i].attack), rel_hlp, end_vol[Nelem, ch], rl_hlp);
							}
						}
						// New notes start only in the first pass of a cell, while less than qdur
						// has passed since the boundary.
						if (t_since_cell < qdur)
						{
							if (Nelem == 0)
							{
								// Chord slot for this cell: with chord_per_tact 2 and MeshMult 1,
								// cells 0 to 15 give tact*2 and cells 16 to 31 give tact*2+1.
								// Parts 1 to 4 reuse this value, which part 0 sets because it
								// comes first in the loop.
								Nrhy = tact * field.chord_per_tact + k * MeshMult[0, tact] * field.chord_per_tact / nq % field.chord_per_tact;
							}
							if (qTail[Nelem, tact, k] > 0)
							{
								int i = Nelem;
								if (Nelem == 0) //Мелодист
								{
									// Picks the note by the running count Kmel within the current
									// tact's notes, so the melody wraps inside a tact.
									Nmel = Nmel_from_K(Kmel);
									int arr_Nnote = Fix_Grade(Gradeseq[Nmel], i);
									end_mel = arr_Nnote;
									// Passing -1 clears any release state, so the new note
									// sustains until a later release.
									Add_Note_to_Stream(AudioBy[i, arr_Nnote], ch, 0, Nelem, frSize, (int)(attacks[Nelem] * Instruments[i].attack), Instruments[i].release, vol_hlp, -1);
									mel_prev = Nmel;
									Kmel++;
								}
								else if (Nelem <= 3) //Аккомпанементатор
								{
									// Chord part Nelem uses ChordNext row Nelem-1, built from the
									// slot's chord grades.
									Prepare_Chord(i, Nrhy, Nelem - 1);
									Renew_Chords(Nelem);
									Add_Chord_to_Stream(ChordNext[Nelem - 1], ch, 0, Nelem, i, frSize, (int)(attacks[Nelem] * Instruments[i].attack), Instruments[i].release, vol_hlp, -1);
								}
								else if (Nelem == 4) //Басист
								{
									// The bass plays voice 2 of the slot's chord.
									int arr_Nnote = Fix_Grade(ChordSeq[2][Nrhy], Nelem);
									end_bass = arr_Nnote;
									Add_Note_to_Stream(AudioBy[Nelem, arr_Nnote], ch, 0, Nelem, frSize, (int)(attacks[Nelem] * Instruments[i].attack), Instruments[Nelem].release, vol_hlp, -1);
									bass_prev = arr_Nnote;
								}
								else if (Nelem == 5) //Dark1
								{
									// qTail holds 5 or 6 here, so this plays drum sample 0 or 1
									// and keeps its sustain in row 5 or 6.
									Add_Note_to_Stream(AudioBy[5, qTail[Nelem, tact, k] - 5], ch, 0, qTail[Nelem, tact, k], frSize, 0, 100, vol_hlp, -1);
								}
							}
						}
					}
				}
				// Drawing runs on the UI thread and receives the current tact, cell and time into
				// the cell.
				game.RunOnUiThread(new Action(() => {
					game.layer.Timer_Tick_manual(tact, k, t_since_cell); //кадрирование потока
				}));
				// Sleeps whatever remains of qdur after this pass's work. The stopwatch is
				// restarted right after; on the first pass it has not been started yet, so the
				// full qdur is slept.
				Java.Lang.Thread.Sleep(System.Math.Max(0, qdur - SW.ElapsedMilliseconds));

				SW.Restart();
				t_since_cell += qdur;
				t_self += qdur;
				cycles++;
			}
		}

		/// <summary>
		/// Starts Parallel_Play on a new Java thread and hands this player to the layer.
		/// </summary>
		public void Play_Automatic()
		{
			new Java.Lang.Thread(() => {
				Parallel_Play(0);
			}).Start();
			game.layer.player = this;
		}

		/// <summary>
		/// Mixes up to size bytes of one sample, starting at byte arr_pos, into channel ch of
		/// streamer, adding to what is already there. rel_start above 0 sets where release begins,
		/// -1 cancels it, and 0 keeps the stored value. A null sample changes only that state.
		/// attack and release are in milliseconds and become bytes at 88.2 per ms.
		/// </summary>
		public void Add_Note_to_Stream(Byte[] Arr, int ch, int arr_pos, int Nelem, int size, int attack, int release, float vol, int rel_start = 0, double vol_decr = 1.0)
		{
			if (rel_start > 0)
			{
				end_rel[Nelem, ch] = rel_start;
			}
			else if (rel_start == -1)
			{
				end_rel[Nelem, ch] = -1; //Отмена.
			}
			if (Arr != null)
			{
				if (Nelem != 5)
				{
					release = System.Math.Min(hum_dur, release);
				}
				int attack_sz = (int)(attack * 88.2);
				int release_sz = (int)(release * 88.2);
				int rel_hlp = end_rel[Nelem, ch];
				// Saved so that the next pass can continue from arr_pos + frSize.
				end_pos[Nelem, ch] = arr_pos;
				end_vol[Nelem, ch] = vol;
				Byte[] bnote = new Byte[2];
				double a;
				int n_stream = ch * frSize;
				size = System.Math.Min(size, Arr.Length - 1);
				// Steps 2 bytes at a time, one signed 16-bit sample per step, so each stereo frame
				// takes two steps.
				for (int i = 0; i < size; i += 2)
				{
					int m1 = (i + n_stream) % sBuf, m2 = (i + n_stream + 1) % sBuf;     //Преобразование к ширине потока
					int s1 = (i + arr_pos) % Arr.Length, s2 = (i + 1 + arr_pos) % Arr.Length; //Преобразование к ширине в массиве
					int sz_end = i + 1 + arr_pos; // Чтобы отрезать затухания раньше
					// Stops at the sample's end, so a short sample falls silent before size is
					// reached.
					if (sz_end < Arr.Length)
					{
						int q = 0;
						bnote[0] = streamer[m1];
						bnote[1] = streamer[m2];
						q += BitConverter.ToInt16(bnote, 0);
						bnote[0] = Arr[s1];
						bnote[1] = Arr[s2];
						a = 1d;
						if (s1 <= attack_sz)
						{
							// Attack ramp from 0 to 1 over the first attack_sz bytes: a 10 ms
							// attack spans 882 bytes.
							a = YaMath.Interpolate_Harmonic(0, 1, 0, attack_sz, s1);
						}
						if (rel_hlp >= 0 && s1 >= rel_hlp)
						{
							// Release ramp from 1 down to 0 over release_sz bytes from rel_hlp;
							// once past it the sustain state resets to -1 and the remaining bytes
							// are mixed at zero gain.
							a = YaMath.Interpolate_Harmonic(1, 0, rel_hlp, rel_hlp + release_sz, s1);
							if (s1 >= rel_hlp + release_sz)
							{
								end_pos[Nelem, ch] = -1;
								end_rel[Nelem, ch] = -1;
								a = 0;
							}
						}
						// The mixed value is clipped to the 16-bit range, so a loud sum does not
						// wrap around.
						Byte[] finbyte = BitConverter.GetBytes((short)Math.Max(short.MinValue, Math.Min(short.MaxValue, q + ((short)(vol * a * BitConverter.ToInt16(bnote, 0))))));
						streamer[m1] = finbyte[0];
						streamer[m2] = finbyte[1];
					}
				}
			}
		}
		/// <summary>
		/// Same mixing as Add_Note_to_Stream, but each sample sums several grades of instrument
		/// slot Ninstr. A voice counts as played when its grade is above 0, and only the first
		/// nplayed entries are read; Prepare_Chord puts its -1 entries last. The slice stops at the
		/// shortest played sample. When bot_index is not -1, the gain is also scaled toward
		/// vol_decr over len(hum_dur) bytes.
		/// </summary>
		public void Add_Chord_to_Stream(int[] chord, int ch, int arr_pos, int Nelem, int Ninstr, int size, int attack, int release, float vol, int rel_start = 0, double vol_decr = 1.0, double bot_index = -1)
		{
			if (rel_start > 0)
			{
				end_rel[Nelem, ch] = rel_start;
			}
			else if (rel_start == -1)
			{
				end_rel[Nelem, ch] = -1; //Отмена.
			}
			int attack_sz = (int)(attack * 88.2);
			int release_sz = (int)(release * 88.2);
			int rel_hlp = end_rel[Nelem, ch];
			end_pos[Nelem, ch] = arr_pos;
			end_vol[Nelem, ch] = vol;
			if (arr_pos == 0)
			{
				// Stored only when a chord starts, so continuation passes in Parallel_Play replay
				// the same grades.
				end_chord[Nelem - 1] = chord;
			}
			Byte[] bnote = new Byte[2];
			double a;
			int q;
			int n_stream = ch * frSize;
			int nplayed = 0;
			for (int i = 0; i < 3; i++)
				if (chord[i] > 0) nplayed++;
			// Using length minus 1 keeps s2 = s1 + 1 inside every played sample.
			int leng = AudioBy[Ninstr, chord[0]].Length - 1;
			for (int i = 1; i < nplayed; i++)
			{
				leng = Math.Min(leng, AudioBy[Ninstr, chord[i]].Length - 1);
			}
			for (int i = 0; i < size; i += 2)
			{
				int m1 = (i + n_stream) % sBuf, m2 = (i + n_stream + 1) % sBuf;     //Преобразование к ширине потока
				int s1 = (i + arr_pos), s2 = (i + 1 + arr_pos); //Преобразование к ширине в массиве
				if (s1 < leng)
				{
					q = 0;
					bnote[0] = streamer[m1];
					bnote[1] = streamer[m2];
					q += BitConverter.ToInt16(bnote, 0);
					a = 1d;
					if (s1 < attack_sz)
					{
						a = YaMath.Interpolate_Harmonic(0, 1, 0, attack_sz, s1);
					}
					if (rel_hlp >= 0 && s1 > rel_hlp)
					{
						a = YaMath.Interpolate_Harmonic(1, 0, rel_hlp, rel_hlp + release_sz, s1);
						if (s1 >= rel_hlp + release_sz)
						{
							end_pos[Nelem, ch] = -1;
							end_rel[Nelem, ch] = -1;
							// Unlike the single-note version, mixing stops at once when the
							// release ends.
							return;
						}
					}
					if (bot_index != -1)
						a *= YaMath.Interpolate_Harmonic(1, vol_decr, 0, len(hum_dur), bot_index + i);
					for (int jk = 0; jk < nplayed; jk++)
					{
						bnote[0] = AudioBy[Ninstr, chord[jk]][s1];
						bnote[1] = AudioBy[Ninstr, chord[jk]][s2];
						q += (short)(vol * a * BitConverter.ToInt16(bnote, 0));
					}
					Byte[] finbyte = BitConverter.GetBytes((short)Math.Max(short.MinValue, Math.Min(short.MaxValue, q)));
					streamer[m1] = finbyte[0];
					streamer[m2] = finbyte[1];
				}
			}
		}
		/// <summary>
		/// Variant of Add_Chord_to_Stream that reads samples from the part's own slot Nelem, caps
		/// release at hum_dur, and applies no extra decay.
		/// </summary>
		public void Add_Chord_to_Stream_Endless(int[] chord, int ch, int arr_pos, int Nelem, int size, int attack, int release, float vol, int rel_start = 0)
		{
			if (rel_start > 0)
			{
				end_rel[Nelem, ch] = rel_start;
			}
			else if (rel_start == -1)
			{
				end_rel[Nelem, ch] = -1; //Отмена.
			}
			int attack_sz = (int)(attack * 88.2);
			int release_sz = (int)(Math.Min(hum_dur, release) * 88.2);
			int rel_hlp = end_rel[Nelem, ch];
			end_pos[Nelem, ch] = arr_pos;
			end_vol[Nelem, ch] = vol;
			if (arr_pos == 0)
			{
				end_chord[Nelem - 1] = chord;
			}
			Byte[] bnote = new Byte[2];
			double a;
			int q;
			int n_stream = ch * frSize;
			int nplayed = 0;
			for (int i = 0; i < 3; i++)
				if (chord[i] > 0) nplayed++;
			int leng = AudioBy[Nelem, chord[0]].Length - 1;
			for (int i = 1; i < nplayed; i++)
			{
				leng = Math.Min(leng, AudioBy[Nelem, chord[i]].Length - 1);
			}
			for (int i = 0; i < size; i += 2)
			{
				int m1 = (i + n_stream) % sBuf, m2 = (i + n_stream + 1) % sBuf;     //Преобразование к ширине потока
				int s1 = (i + arr_pos), s2 = (i + 1 + arr_pos); //Преобразование к ширине в массиве
				if (s1 < leng)
				{
					q = 0;
					bnote[0] = streamer[m1];
					bnote[1] = streamer[m2];
					q += BitConverter.ToInt16(bnote, 0);
					a = 1d;
					if (s1 < attack_sz)
					{
						a = YaMath.Interpolate_Harmonic(0, 1, 0, attack_sz, s1);
					}
					if (rel_hlp >= 0 && s1 > rel_hlp)
					{
						a = YaMath.Interpolate_Harmonic(1, 0, rel_hlp, rel_hlp + release_sz, s1);
						if (s1 >= rel_hlp + release_sz)
						{
							end_pos[Nelem, ch] = -1;
							end_rel[Nelem, ch] = -1;
							return;
						}
					}
					for (int jk = 0; jk < nplayed; jk++)
					{
						bnote[0] = AudioBy[Nelem, chord[jk]][s1];
						bnote[1] = AudioBy[Nelem, chord[jk]][s2];
						q += (short)(vol * a * BitConverter.ToInt16(bnote, 0));
					}
					Byte[] finbyte = BitConverter.GetBytes((short)Math.Max(short.MinValue, Math.Min(short.MaxValue, q)));
					streamer[m1] = finbyte[0];
					streamer[m2] = finbyte[1];
				}
			}
		}
		/// <summary>
		/// Counts long gaps in a cyclic grid of L entries, where positive entries are onsets and
		/// negative ones end the previous note. An onset counts when its distance from the previous
		/// onset exceeds lim; for the first onset that distance wraps from the last onset. A
		/// negative entry counts its own distance from the last onset and stops the next onset from
		/// counting. For {1,0,0,0,1,0,0,0} with lim 3, both onsets see distance 4, giving 2.
		/// </summary>
		int Get_Nlong(int[] Mesh, int L, int lim)
		{
			int Nlong = 0;
			int dist = 0;
			int last = -1;
			int last_pos = -1;
			for (int i = L - 1; i >= 0; i--)
			{
				if (Mesh[i] > 0)
				{
					last_pos = i;
					break;
				}
			}
			for (int i = 0; i < L; i++)
			{
				if (Mesh[i] > 0)
				{
					if (dist >= 0)
					{
						if (last >= 0)
							dist = i - last;
						else
							dist = i + L - last_pos;
						if (dist > lim)
							Nlong++;
					}
					dist = 0;
					last = i;
				}
				else if (Mesh[i] < 0)
				{
					if (last >= 0)
						dist = i - last;
					else
						dist = i + L - last_pos;
					if (dist > lim)
						Nlong++;
					dist = -1;
				}
			}
			return Nlong;
		}
		/// <summary>
		/// Builds the onset and volume grid of tact kr before it plays: clamps and publishes its
		/// intensities, has field pick parties for it, writes onsets from field.Check_Mesh, and
		/// fills the volume envelope.
		/// </summary>
		public void Construct_mesh(int kr)
		{
			int Ntact = kr;
			for (int Nelem = 0; Nelem < Nelems; Nelem++)
			{
				// Intensities are kept within 0 to 4 only here, so Apply_Effect can leave values
				// outside that range until a tact is built; the clamp then writes them back.
				MeshIntens[Nelem, Ntact] = System.Math.Max(0, MeshIntens[Nelem, Ntact]);
				MeshIntens[Nelem, Ntact] = System.Math.Min(4, MeshIntens[Nelem, Ntact]);
				field.Intensity[Nelem] = MeshIntens[Nelem, Ntact];
			}
			// Tacts 0 to 7 map to (0, tact) and tacts 8 to 15 to (1, tact-8), so tact 11 gives (1,
			// 3). field.Intensity is set above before this call, and Check_Mesh is read after it.
			field.Change_Parties(Ntact / 8, Ntact % 8);
			for (int Nelem = 0; Nelem < Nelems; Nelem++)
			{
				for (int Nq = 0; Nq < nq; Nq++)
				{
					qTail[Nelem, Ntact, Nq] = 0;
				}
				for (int Nbeat = 0; Nbeat < 8; Nbeat++)
				{
					if (Nelem != 5)
					{
						if (field.Check_Mesh[Nelem][Nbeat])
						{
							for (int rep = 0; rep < MeshMult[Nelem, 0]; rep++)
							{
								// With MeshMult 1, each of the 8 beats takes cell beat*4. With 2,
								// the beats squeeze into the first half at beat*2 and repeat 16
								// cells later, so beat 3 lands on cells 6 and 22.
								qTail[Nelem, Ntact, Nbeat * (nq / (8 * MeshMult[Nelem, 0])) + rep * nq / MeshMult[Nelem, 0]] = 1;
							}
						}
					}
					else
					{
						// Drum kind 1 is written first and kind 0 after it, so when both have a
						// beat, value 5 wins.
						for (int Ndrum = 1; Ndrum >= 0; Ndrum--)
						{
							if (field.Check_Mesh[Nelem + Ndrum][Nbeat])
							{
								for (int rep = 0; rep < MeshMult[Nelem, 0]; rep++)
								{
									qTail[Nelem, Ntact, Nbeat * (nq / (8 * MeshMult[Nelem, 0])) + rep * nq / MeshMult[Nelem, 0]] = 5 + Ndrum;
								}
							}
						}
					}
				}
				// Multipliers are read only from column 0 and reset after each tact, so a doubling
				// set by Apply_Effect lasts for one built tact.
				MeshMult[Nelem, 0] = 1;
			}
			for (int Nelem = 0; Nelem < Nelems; Nelem++)
			{
				// Cells 0 to 15 take the falling envelope and cells 16 to 31 the rising one.
				float[] env = Get_vol_env(2, -1);
				for (int Nq = 0; Nq < nr; Nq++)
				{
					qVol[Nelem, Ntact, Nq] = env[Nq];
				}
				env = Get_vol_env(2, 1);
				for (int Nq = nr; Nq < nq; Nq++)
				{
					qVol[Nelem, Ntact, Nq] = env[Nq];
				}
			}
		}
		/// <summary>
		/// Applies one of four effect types. dur 0 changes intensities across all 16 tacts, which
		/// take hold as each tact is next built. dur 1 raises grid multipliers for the next built
		/// tact in types 0, 2 and 3, switches an instrument in the background, and also sets
		/// gradeshift in types 0 and 3.
		/// </summary>
		public void Apply_Effect(int dur, int type)
		{
			if (type == 0)
			{
				if (dur == 0)
				{
					for (int i = 0; i < nr; i++)
					{
						if (MeshIntens[0, i] == 0)
						{
							MeshIntens[0, i] = 1;
							MeshIntens[1, i]++;
							MeshIntens[2, i]++;
							// Where the melody is silent it is turned on and the bass set to 2;
							// otherwise the other parts rise, part 3 is set to 1 and the drums
							// drop by one.
							MeshIntens[4, i] = 2;
						}
						else
						{
							MeshIntens[1, i]++;
							MeshIntens[2, i]++;
							MeshIntens[4, i]++;
							MeshIntens[3, i] = 1;
							MeshIntens[5, i]--;
						}
					}
				}
				else if (dur == 1)
				{
					MeshMult[1, 0] = 2;
					MeshMult[2, 0] = 2;
					MeshMult[4, 0] = 2;
					gradeshift = 0;
					Switch_Instrument(3, 0);
				}
			}
			else if (type == 1)
			{
				if (dur == 0)
				{
					for (int i = 0; i < nr; i++)
					{
						MeshIntens[0, i]++;
						MeshIntens[1, i] = 2;
						MeshIntens[2, i] = 2;
						MeshIntens[4, i] = 2;
					}
				}
				else if (dur == 1)
				{
					Switch_Instrument(4, 0);
				}
			}
			else if (type == 2)
			{
				if (dur == 0)
				{
					for (int i = 0; i < nr; i++)
					{
						MeshIntens[0, i]++;
						MeshIntens[1, i] = 3;
						MeshIntens[2, i] = 3;
					}
				}
				else if (dur == 1)
				{
					MeshMult[1, 0] = 2;
					MeshMult[0, 0] = 2;
					MeshMult[4, 0]++;
					Switch_Instrument(4, 1);
				}
			}
			else if (type == 3)
			{
				if (dur == 0)
				{
					for (int i = 0; i < nr; i++)
					{
						MeshIntens[2, i] -= 2;
						MeshIntens[4, i] -= 1;
						MeshIntens[5, i] -= 2;
						MeshIntens[0, i]++;
						MeshIntens[1, i]++;
						MeshIntens[3, i] += 2;
					}
				}
				else if (dur == 1)
				{
					MeshMult[1, 0] = 2;
					gradeshift = 5;
					Switch_Instrument(3, 1);
				}
			}
		}
		/// <summary>
		/// Builds a 32-cell envelope that repeats period times, each cycle lasting per = nq/period
		/// cells. A negative sign ramps from 0.9 to 0.4 by phase. A sign of 0 or above ramps from
		/// 0.4 to 0.9 at position (phase+per)%(per+1); with per 16 that maps phase 0 to 16, phase 1
		/// to 0 and phase 2 to 1. A sign of exactly 90 gives all zeros.
		/// </summary>
		public float[] Get_vol_env(double period, float sign)
		{
			float[] env = new float[nq];
			int per = (int)(nq / period);
			for (int i = 0; i < nq; i++)
			{
				float v = 0;
				int phase = i % per;
				if (sign != 90)
				{
					if (sign >= 0)
					{
						v = (float)YaMath.Interpolate_Harmonic(0.4f, 0.9f, 0, nq / period, (phase + per) % (per + 1));
					}
					else if (sign < 0)
					{
						v = (float)YaMath.Interpolate_Harmonic(0.9f, 0.4f, 0, nq / period, phase);
					}
				}
				env[i] = v;
			}
			return env;
		}
		/// <summary>
		/// Writes drum sample num+2 into hand track [num, nbuf], no longer than the track's buffer
		/// counted as frames of 4 bytes.
		/// </summary>
		public void Fill_hand_buf(int num, int nbuf)
		{
			int size = handTr[num, nbuf].BufferSizeInFrames * 4;
			size = System.Math.Min(AudioBy[5, 2 + num].Length, size);
			handTr[num, nbuf].Write(AudioBy[5, num + 2], 0, size);
			handTr[num, nbufs[num]].SetVolume(0.9f);
		}
		/// <summary>
		/// Restarts the current track of hand num and flips nbufs between 0 and 1, so the next call
		/// uses the other track.
		/// </summary>
		public void Play_Hand(int num)
		{
			if (handTr[num, nbufs[num]].PlayState == PlayState.Playing)
			{
				handTr[num, nbufs[num]].Stop();
			}
			handTr[num, nbufs[num]].Play();
			nbufs[num] = 1 - nbufs[num];
		}
		public bool[] switch_instr;
		/// <summary>
		/// Fills ChordNext[Nchord] with depths[Nchord+1] voices, voice i taken from
		/// ChordSeq[i][Nrhy] and folded into the part's range by Fix_Grade; the remaining entries
		/// get -1. For Nchord 0 that means two voices and one -1.
		/// </summary>
		public void Prepare_Chord(int Nelem, int Nrhy, int Nchord)
		{
			int local = 0;
			if (Nchord == 0) local = 0;
			for (int i = 0; i < depths[Nchord + 1]; i++)
			{
				ChordNext[Nchord][i] = Fix_Grade(ChordSeq[(i + local) % 3][Nrhy], Nelem, (i + local) % 3);
			}
			for (int i = depths[Nchord + 1]; i < 3; i++)
			{
				ChordNext[Nchord][i] = -1;
			}
		}
		/// <summary>
		/// Copies the prepared voices of chord part Nch, numbered 1 to 3, into ChordPlay row Nch-1.
		/// </summary>
		public void Renew_Chords(int Nch)
		{
			for (int i = 0; i < 3; i++)
			{
				ChordPlay[Nch - 1][i] = ChordNext[Nch - 1][i];
			}
		}
		/// <summary>
		/// Applies gradeshift and the per-instrument octave offsets chosen by name, then moves the
		/// grade by whole octaves of 7 into the instrument's range. For an octave range of {3, 5}
		/// that range is 15 to 35: grade 40 becomes 33 and grade 5 becomes 19.
		/// </summary>
		public int Fix_Grade(int Grade, int Nelem, int nvoice = -1)
		{
			int grade = Grade + gradeshift;
			if (Instruments[Nelem].Instr_name == "Organ_2-6")
			{
				grade += 7;
			}
			if (Instruments[Nelem].Instr_name == "Contrabass_1-4")
			{
				grade -= 7;
			}
			int[] diap = Instruments[Nelem].oct_diapasone;
			//для инструментов
			while (grade >= diap[1] * 7 + 1)
			{
				grade -= 7;
			}
			while (grade < (diap[0] - 1) * 7 + 1)
			{
				grade += 7;
			}
			return grade;
		}
		/// <summary>
		/// Maps a grade to a sample file name: the octave is 1 + (grade-1)/7 and the remainder
		/// picks a letter from c to b. Grade 9 gives d2 and grade 36 gives c6. Grade 0 yields "1"
		/// with no letter, because C# integer division truncates toward zero.
		/// </summary>
		public string Name_from_Grade(int grade)
		{
			string mus_grade, oct_grade;
			int oct_shift = 1 + (grade - 1) / 7;
			oct_grade = oct_shift.ToString();
			mus_grade = "";
			oct_shift = grade - (Convert.ToInt32(oct_grade) - 1) * 7 - 1;
			switch (oct_shift)
			{
				case 0:
					mus_grade = "c";
					break;
				case 1:
					mus_grade = "d";
					break;
				case 2:
					mus_grade = "e";
					break;
				case 3:
					mus_grade = "f";
					break;
				case 4:
					mus_grade = "g";
					break;
				case 5:
					mus_grade = "a";
					break;
				case 6:
					mus_grade = "b";
					break;
				default:
					break;
			}
			return mus_grade + oct_grade;
		}
		/// <summary>
		/// Converts milliseconds to bytes, rounded down to whole 4-byte frames: 10 ms gives 220
		/// frames, or 880 bytes.
		/// </summary>
		int len(double _dur)
		{
			return (int)(_dur * 88.2 / 4d) * 4;
		}
		/// <summary>
		/// Returns the Gradeseq index of note km within the current tact, wrapping by the tact's
		/// note count: with TactStart values 10 and 14 and km 6, the result is 10 + 6 % 4 = 12. The
		/// last tact ends at maxNote+1. Each tact needs at least one note.
		/// </summary>
		public int Nmel_from_K(int km)
		{
			int tact = this.tact;
			int tact_posA = TactStart[tact];
			int tact_posB;
			if (tact == nr - 1) tact_posB = maxNote + 1;
			else tact_posB = TactStart[tact + 1];
			int tact_sz = tact_posB - tact_posA;
			return tact_posA + km % tact_sz;
		}
		public int tact_shift = 0;
		/// <summary>
		/// Position of kt within a cycle of 8 tacts.
		/// </summary>
		public int Ktact_from_K(int kt)
		{
			return kt % 8;
		}
		public float[] Dynamic;
		public bool[] change_instr;
		public bool change_intens;
		public int next_mel;

		float[] last_w = new float[6];
		float[] last_a = new float[6];

		int[] a_strike = new int[6] { -1, -1, -1, -1, -1, -1 };
		double[] dA_prev = new double[3]{ 0, 0, 0 };
		float[] sil_rate = new float[6];
		int[] strike_state = new int[3];
		/// <summary>
		/// Works on three-axis motion data: finds the norm and the largest axis of acc, and marks
		/// a_strike 0 for every axis whose dA exceeds 4.5 while the norm of dA exceeds 5.
		/// Afterwards it keeps dA in dA_prev.
		/// </summary>
		public void Processs_State(double dt, double[] A, double[] dA, float[] acc, float[,] acc_hist)
		{
			//Нормы
			double acc_norm = 0;
			int where_max=0;
			for (int i=0; i<3; i++)
			{
				acc_norm+= acc[i]*acc[i];
				if (Math.Abs(acc[i])>Math.Abs(acc[where_max]))
				{
					where_max=i;
				}
			}
			acc_norm = Math.Sqrt(acc_norm);
			double ud_strike=5;
			double dA_prev_norm=0;
			for (int i=0; i< 3; i++)
			{
				dA_prev_norm+= Math.Abs(dA[i]*dA[i]);
			}
			dA_prev_norm = Math.Sqrt(dA_prev_norm);
			int[] order = new int[3] { 0, 1, 2 };
			//Найти основное направление кривизны
			for (int i = 0; i < 3; i++)
			{
				int opp = order[i];
				// Both tests use ud_strike of 5: the whole vector must exceed 5 and the single
				// axis 0.9 of that.
				if (Math.Abs(dA_prev_norm) > ud_strike && Math.Abs(dA[i]) > ud_strike * 0.9)
				{
					a_strike[opp] = 0;
				}
			}
			for (int i=0; i<3; i++)
			{
				dA_prev[i]=dA[i];
			}
		}
	}
}
