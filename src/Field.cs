/*
 * Generates a looping piece as scale-degree melodies plus on/off step patterns for accompanying
 * parts. Load_Music builds the periods and shortens tact rhythms to make room for pickup notes.
 * Tact_Changed then fills one tact: it picks a start note near the tact's harmony, draws random
 * intervals until they fit the register and end near the next chord, snaps cadence notes, writes
 * pickup notes leading into the next tact, and asks the tact to harmonize. GradeLast and isJump
 * carry state from one tact into the next, so each call builds on the previous one. Separately,
 * Change_Parties turns the per-part Intensity values into 8-step patterns in Check_Mesh, using the
 * pattern generators and the player's orientation settings.
 */
using CocosSharp;
using Android.Media;
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Util;
using Java.Lang;


namespace AutoMusic
{
    public class Field
    {
        /// <summary>
        /// Single random source behind every choice in this class, so the whole generated result
        /// depends on its sequence of draws.
        /// </summary>
        public System.Random rand = new System.Random();
        public MainActivity Game;
        //--------------------------
        public int Nmelodies = 2;
        /// <summary>
        /// One Period per melody, indexed by Nmel everywhere below; it is created in Load_Music, so
        /// the tact methods need Load_Music to have run first.
        /// </summary>
        public Period[] AuxPeriod;
        //---------------------------
        public const int shift = 0;
        public int Nloop = 8;
        public Player player;
        //--------Field Changed----------
        public bool[][] Check_Mesh;
        /// <summary>
        /// Current level per part; Change_Parties reads this array, while callers write
        /// Intensity_Next, which only takes effect through Switch_Intensity.
        /// </summary>
        public int[] Intensity;
        public int[] Intensity_Next;
        public int[] Intens_Max = new int[] { 1, 4, 4, 2, 4, 4 };
        /// <summary>
        /// Zero makes Filter_Bass follow the Hor pattern; any other value makes it follow Vert.
        /// Create_Parties resets it to zero.
        /// </summary>
        private int bass_orient;
        public int[][][] Presence;
        public int[] Gamma;
        //--------------------------------
        Melody M = new Melody();
        /// <summary>
        /// Two rhythm pattern sources: R1 supplies the Hor pattern and R2 the Vert pattern wherever
        /// both are combined.
        /// </summary>
        Rhytm R1 = new Rhytm(0);
        Rhytm R2 = new Rhytm(1);
        Pad P = new Pad();
        Bass B = new Bass();
        Drums D = new Drums();



        //--------------------------------
        public int lowest_bass_octave = 1;
        public int harm_smooth = 2;
        public int chord_g_freq = 1;
        public int bass_row = 3;
        public int bass_diapasone = 3;
        public int chord_per_tact = 4;
        public int diapasone = 19;
        /// <summary>
        /// Largest allowed absolute sum of one tact's intervals, which limits how far a tact can
        /// drift from its start note.
        /// </summary>
        public int LimWidth = 7;
        /// <summary>
        /// Notes are scale-degree numbers, with 7 degrees per octave throughout the arithmetic; the
        /// usable range is lowest to lowest + diapasone inclusive, 22 to 41 with these defaults.
        /// </summary>
        public int lowest = 22;
        public int bm_sym = 12;
        //Tact Vars
        bool isJump = false;
        /// <summary>
        /// Last degree written for the previous tact, pickup notes included; it anchors the next
        /// tact's start note.
        /// </summary>
        int GradeLast;
        int StartNote;
        public int NoteNum = 0;
        public int TactNum = 0;
        public int MelodyNum = 0;
        public int JumpTact = -1;
        /// <summary>
        /// Count of notes at the end of the current tact that Note_Changed snaps to cadence
        /// degrees.
        /// </summary>
        public int N_Cadance = 0;
        public string Type_Cadance;
        /// <summary>
        /// Interval row per tact number within a period; a repeated tact reads the row of the tact
        /// it repeats, so rows are overwritten as tacts are rebuilt.
        /// </summary>
        public int[][] TactIntervals = new int[8][];

        /// <summary>
        /// Конструктор
        /// </summary>
        public Field(MainActivity e_game)
        {
            // Sets up the major scale and zeroes both intensity arrays; periods and meshes are
            // created later by Load_Music.
            Game = e_game;
            Create_Gamma("N_major");
            Intensity = new int[Nloop];
            Intensity_Next = new int[Nloop];
            for (int i = 0; i < Nloop; i++)
            {
                Intensity[i] = 0;
                Intensity_Next[i] = 0;
            }
        }



        /// <summary>
        /// Загрузить музыку
        /// </summary>
        /// <param name="e_min_dur"> Минимульная продолжительность</param>
        public void Load_Music(int e_min_dur)
        {
            AuxPeriod = new Period[Nmelodies];
            for (int i = 0; i < Nmelodies; i++)
            {
                AuxPeriod[i] = new Period(this);
                // Next's upper bound is exclusive, so the argument is 1 to 4.
                AuxPeriod[i].Period_Create(this, rand.Next(1, 5));
            }

            // Must run before any notes are written, because it gives each tact a new zero-filled
            // Grade array sized to its shortened rhythm.
            Add_Rhytm_Pretacts();
            Check_Mesh = new bool[Nloop][];
            for (int i = 0; i < Nloop; i++)
            {
                Check_Mesh[i] = new bool[8];
                for (int j = 0; j < 8; j++)
                {
                    Check_Mesh[i][j] = false;
                }
            }
            // Random first anchor in the middle half of the range: with lowest 22 and diapasone 19
            // it is 22 plus Next(4, 14), which gives 26 to 35.
            GradeLast = lowest + rand.Next(diapasone / 4, diapasone * 3 / 4);
        }
        /// <summary>
        /// Изменить Такт
        /// </summary>
        ///<param name="Nmel"> Период</param> 
        ///<param name="Kt"> Такт</param>
        ///<param name="NumKupl"> Номер куплета</param>
        public void Tact_Changed(int Nmel, int Kt, int NumKupl)
        {
            //-------Общий Регистр-------
            lowest = Lowest_for_Tact(Kt);
            //-------Номер Мелодии-------
            MelodyNum = Nmel;
            TactNum = Kt;
            //---------------------------
            int M = AuxPeriod[Nmel].Tacts[Kt].Grade.Length;
            //-------Количество нот, которые должны быть Каденцией-------
            N_Cadance = 0;
            // Only odd tacts close a phrase; Cadances holds one entry per pair of tacts, so tact 3
            // reads Cadances[1].
            if (Kt % 2 == 1) // Каденция -> Такт оканчивается "гармонически"
            {
                Type_Cadance = AuxPeriod[Nmel].Cadances[(Kt / 2)];
            }
            else
            {
                Type_Cadance = "";
            }
            // The cadence length is capped by the tact's note count: a two-note tact with
            // FullIdeal gets 2, not 3.
            if (Type_Cadance == "FullIdeal")
            {
                N_Cadance = System.Math.Min(3, M);
            }
            else if (Type_Cadance == "FullNonIdeal")
            {
                N_Cadance = System.Math.Min(2, M);
            }
            else if (Type_Cadance == "Half")
            {
                N_Cadance = 1;
            }
            //-------Повтор мелодии-------
            int repeatKt = AuxPeriod[Nmel].Get_Melody_N(Kt);
            //-------Старт мелодии--------
            StartNote = First_Note_of_Tact(Nmel, Kt, GradeLast);
            //-------Попытка создания интервалов-------
            if (repeatKt == -1) // Нет повтора мелодии
            {
                // A tact with M notes needs M - 1 intervals after its start note; on a repeat, the
                // earlier tact's row is passed in and copied as far as it reaches.
                TactIntervals[Kt] = CreateTactIntervals(AuxPeriod[Nmel].Tacts[Kt].Grade.Length - 1, AuxPeriod[Nmel].Melodic_Group, Nmel, Kt, StartNote, null);
            }
            else // Есть повтор мелодии
            {
                TactIntervals[Kt] = CreateTactIntervals(AuxPeriod[Nmel].Tacts[Kt].Grade.Length - 1, AuxPeriod[Nmel].Melodic_Group, Nmel, Kt, StartNote, TactIntervals[repeatKt]);
            }

            int l, k, q;
            //------Создание нот--------------
            for (int n = 0; n < AuxPeriod[Nmel].Tacts[Kt].Grade.Length; n++) {
                // The first note takes the computed start directly; each later note is the
                // previous note plus its interval.
                if (n == 0) {
                    Note_Changed(Nmel, Kt, n, StartNote);
                }
                else {
                    Note_Changed(Nmel, Kt, n, -1);
                }
            }
            //------Изменение такта с учётом пред. такта и пре-такта--------------
            q = Find_Last_Note(Nmel, Kt)[0];


            // For tacts 0 to 6, the pickup is added only when the next tact in this period has
            // one; the next start note and its first duration guide the pickup's shape.
            if (Kt < 7) {
                k = First_Note_of_Tact(Nmel, Kt + 1, q);
                l = AuxPeriod[Nmel].Tacts[Kt + 1].Rhytm[0, 0];
                if (AuxPeriod[Nmel].HasPreTact[Kt + 1]) {
                    AuxPeriod[Nmel].Tacts[Kt] = Apply_Grade_PreTact(AuxPeriod[Nmel].Tacts[Kt], AuxPeriod[Nmel].PreTact, k, l);
                }
            }
            else { // Последний такт, добавляем пре-такт от другого периода

                // The last tact always gets a pickup, taken from the period at index Nmel - 1
                // wrapped around; with two melodies that is the other period, and its tact 0
                // harmony sets the target start.
                k = First_Note_of_Tact((Nmel - 1 + Nmelodies) % Nmelodies, 0, q);
                l = AuxPeriod[(Nmel - 1 + Nmelodies) % Nmelodies].Tacts[0].Rhytm[0, 0];
                AuxPeriod[Nmel].Tacts[Kt] = Apply_Grade_PreTact(AuxPeriod[Nmel].Tacts[Kt], AuxPeriod[(Nmel - 1 + Nmelodies) % Nmelodies].PreTact, k, l);

            }
            // Marks the tact so Find_Last_Note skips the pickup notes when it reads this tact
            // later.
            AuxPeriod[Nmel].AddedPreTact[Kt] = true;
            //------Новый Старт-------------
            int new_start = First_Note_of_Tact(Nmel, Kt + 1, AuxPeriod[Nmel].Tacts[Kt].Grade[AuxPeriod[Nmel].Tacts[Kt].Grade.Length - 1]);
            // Stored after the pickup is written, so the next tact starts near the pickup's final
            // note.
            GradeLast = AuxPeriod[Nmel].Tacts[Kt].Grade[AuxPeriod[Nmel].Tacts[Kt].Grade.Length - 1];

            //--------Создаём гармонизацию-----------
            Create_Harmonization(Nmel, Kt);

        }

        /// <summary>
        /// Изменить ноту
        /// </summary>
        public void Note_Changed(int Nmel, int Kt, int Kn, int direct_grade)
        {
            // Computes one note. A direct_grade of -1 means the note is derived from the previous
            // note plus its interval; any other value is written as given.
            int g = 0;

            if (direct_grade == -1)
            {
                int last = 0;
                // The previous note comes from the same tact, from the end of the previous tact,
                // or for tact 0 from the end of tact 7 of this period.
                if (Kn != 0)
                {
                    last = AuxPeriod[Nmel].Tacts[Kt].Grade[(Kn - 1)];
                }
                else
                {

                    if (Kt != 0)
                    {
                        last = AuxPeriod[Nmel].Tacts[(Kt - 1)].Grade[AuxPeriod[Nmel].Tacts[(Kt - 1)].Grade.Length - 1];
                    }
                    else
                    {
                        last = AuxPeriod[Nmel].Tacts[7].Grade[AuxPeriod[Nmel].Tacts[7].Grade.Length - 1];
                    }
                }
                g = last + TactIntervals[Kt][Kn - 1];
                // The index counts from the end of the tact: with 5 notes and N_Cadance 3, notes
                // 2, 3 and 4 get positions 2, 1 and 0 and are snapped.
                if (AuxPeriod[Nmel].Tacts[Kt].Grade.Length - 1 - Kn < N_Cadance)
                {
                    g = Choose_Cadance_Note(g, AuxPeriod[Nmel].Tacts[Kt].Grade.Length - 1 - Kn);
                }
            }
            else
            {
                g = direct_grade;
            }

            AuxPeriod[Nmel].Tacts[Kt].Grade[Kn] = g;

        }

        /// <summary>
        /// Генерировать последовательность аккордов
        /// </summary>
        public int Tact_Sequence(int Kt, int KtRep, int Nmel) {
            // Returns a random choice of two offsets between the harmonies of tacts Kt and KtRep:
            // with h1 = 5 and h2 = 1 it returns 4 or 3.
            int h1 = AuxPeriod[Nmel].Harmonic_Struct[Kt];
            int h2 = AuxPeriod[Nmel].Harmonic_Struct[KtRep];
            int sec_cord = 0;
            if (rand.Next(0, 2) == 0) //Следующий аккорд - квинтовый круг / обратный квинтовый круг
            {
                sec_cord = h1 - h2;
            }
            else
            {
                sec_cord = 7 - h1 + h2;
            }
            return sec_cord;
        }

        /// <summary>
        /// Создать массив интервалов по ноте
        /// </summary>
        /// <param name="L"> Длина</param>
        /// <param name="mel_group">Группа</param>
        /// <param name="Nmel"> Период</param>
        /// <param name="Kt"> Такт</param>
        /// <param name="startNote"> Стар нота</param>
        /// <param name="ExternalInterv"> Внешний массив</param>
        /// <returns> Массив интервалов по ноте</returns>
        int[] CreateTactIntervals(int L, int[] mel_group, int Nmel, int Kt, int startNote, int[] ExternalInterv)
        {
            // Produces L intervals by trial and error; the outer loop retries the whole tact until
            // the net width, the register and the ending chord all pass.
            int[] ret = new int[L];
            int overall_width = 0;
            int highest_grade = 0;
            int lowest_grade = 90;
            int newcandidote = startNote;
            bool stage_jump = false;
            int reach = 3;
            int jumpside = 0;
            //-------------Аккорд-------------------
            int cord = 0;
            int count_cord = 0;
            int h = 1;
            // Target harmony is that of the following tact (tact 0 after tact 7), folded by
            // octaves into the register so the end-of-tact check compares like with like.
            if (Kt != 7)
            {
                h = AuxPeriod[Nmel].Harmonic_Struct[Kt + 1];
            }
            else
            {
                h = AuxPeriod[Nmel].Harmonic_Struct[0];
            }
            while (h < lowest) {
                h += 7;
            }
            while (h > lowest + diapasone) {
                h -= 7;
            }
            int last_grade = 0;
            // For tact 0 the start note itself is used, so the leap test below sees no leap there.
            if (Kt != 0)
            {
                last_grade = AuxPeriod[Nmel].Tacts[Kt - 1].Grade[AuxPeriod[Nmel].Tacts[Kt - 1].Grade.Length - 1];
            }
            else
            {
                last_grade = StartNote;
            }
            bool step_too_small = false;
            int EI_length = 0;
            // With a given interval row the outer loop runs exactly once, since its condition
            // requires EI_length to be zero.
            if (ExternalInterv != null)
            {
                EI_length = ExternalInterv.Length;
            }
            //---------------------------------
            int BigCounter = 99;
            // BigCounter starts at 99; once it drops below 0 the chord check is forced to pass,
            // and once it reaches -90 a leap from the previous tact no longer triggers the
            // recovery stage.
            do
            {
                BigCounter--;
                jumpside = 0;
                // A start at least 4 degrees from the previous note counts as a leap; the next
                // intervals then step back against it.
                if (System.Math.Abs(startNote - last_grade) >= 4 && BigCounter > -90)
                {
                    isJump = true;
                    stage_jump = true;
                    jumpside = System.Math.Sign(startNote - last_grade);
                }
                newcandidote = startNote;
                overall_width = 0;
                reach = 3;
                highest_grade = 0;
                lowest_grade = 99;
                count_cord = 0;
                step_too_small = false;
                for (int i = 0; i < L; i++)
                {
                    int Counter = 49;
                    // Only positions beyond the given row are generated; earlier positions copy
                    // it.
                    if (i >= EI_length)
                    {
                        do
                        {

                            Counter--;
                            // If no leap is pending, the first interval has a 1 in 2 chance of
                            // becoming a leap of 4 to 7 degrees. In 8 of 10 cases jumpside takes
                            // the leap's sign, so the following steps move back; otherwise they
                            // keep going the same way.
                            if (i == 0 && rand.Next(0, 2) == 0 && !isJump)
                            {
                                ret[i] = (1 - 2 * rand.Next(0, 2)) * rand.Next(4, 8);
                                stage_jump = true;
                                if (rand.Next(0, 10) < 8)
                                {
                                    jumpside = System.Math.Sign(ret[i]);
                                }
                                else
                                {
                                    jumpside = -System.Math.Sign(ret[i]);
                                }
                            }
                            else
                            {

                                int Counter2 = 99;
                                do
                                {
                                    // Outside the recovery stage, an interval is a random member
                                    // of the melodic group with a random sign.
                                    if (!stage_jump)
                                    {
                                        ret[i] = (1 - 2 * rand.Next(0, 2)) * (mel_group[rand.Next(0, mel_group.Length)]);
                                    }
                                    else
                                    {
                                        //Делаем скачок в сторону
                                        if (rand.Next(0, 3) == 0)
                                        {
                                            // During recovery the step is 2 with chance 1 in 3,
                                            // else 1, and it moves against jumpside.
                                            ret[i] = 2;
                                        }
                                        else
                                        {
                                            ret[i] = 1;
                                        }
                                        ret[i] *= -jumpside;
                                        if (Counter < 0)
                                        {
                                            ret[i] *= 1 - 2 * rand.Next(0, 2);
                                        }
                                    }
                                    Counter2--;
                                }
                                while (Counter2 > 0 & step_too_small && (newcandidote + ret[i]) % 7 != 1 && (newcandidote + ret[i]) % 7 != 3 && (newcandidote + ret[i]) % 7 != 5);

                                if (step_too_small)
                                {
                                    step_too_small = false;
                                }
                            }

                            // Up to 49 draws are made until the new note stays inside the
                            // register; the last draw is kept even if it does not.
                            if (newcandidote + ret[i] >= lowest && newcandidote + ret[i] <= lowest + diapasone)
                            {
                                break;
                            }
                        }
                        while (Counter > 0);
                        // A 6-semitone distance between scale degrees (a tritone) sets
                        // step_too_small, so the next pick must land on degree 1, 3 or 5.
                        if (System.Math.Abs(Gamma[newcandidote + ret[i]] - Gamma[newcandidote]) == 6)
                        {
                            step_too_small = true;
                        }
                        // Two consecutive intervals that together make exactly an octave (±7
                        // degrees) also set step_too_small for the next pick.
                        if (i > 0 && System.Math.Abs(ret[i] + ret[i - 1]) == 7)
                        {
                            step_too_small = true;
                        }
                        // reach starts at 3, so the recovery stage lasts for the first four
                        // generated intervals and then ends.
                        if (reach > 0)
                        {
                            reach--;
                        }
                        else
                        {
                            stage_jump = false;
                        }
                    }
                    else
                    {
                        ret[i] = ExternalInterv[i];
                    }
                    // Running totals feed the retry test: the net width against LimWidth, and the
                    // highest and lowest notes against the register.
                    overall_width += ret[i];
                    newcandidote += ret[i];
                    if (newcandidote > highest_grade)
                    {
                        highest_grade = newcandidote;
                    }
                    if (newcandidote < lowest_grade)
                    {
                        lowest_grade = newcandidote;
                    }
                }
                // cord ends as the tact's last note; it must be within 5 degrees of the target
                // harmony h unless the tact has only one note.
                cord = startNote;
                for (int i = 0; i < AuxPeriod[Nmel].Tacts[Kt].Grade.Length - 1; i++)
                {
                    cord += ret[i];
                }
                for (int i = 0; i < AuxPeriod[Nmel].Melodic_Group.Length; i++)
                {
                    if (System.Math.Abs(cord - h) <= 5) //Если разница не больше 5 ступеней с нужным аккордом.
                    {
                        count_cord = 1;
                    }
                }
                // After 100 failed tries the chord check is dropped so the loop can end on width
                // and range alone.
                if (BigCounter < 0)
                {
                    count_cord = 1;
                }
            }
            while (EI_length == 0 && (System.Math.Abs(overall_width) > LimWidth || highest_grade > lowest + diapasone || lowest_grade < lowest || (!(count_cord == 1) && AuxPeriod[Nmel].Tacts[Kt].Grade.Length != 1)));
            // Clears the leap flag so the next tact starts without a pending leap unless a pickup
            // sets it again.
            isJump = false;
            return ret;
        }


        /// <summary>
        /// Первая нота такта, максимум нужно сдвинуть на октаву
        /// </summary>
        /// <param name="Nmel"> Период</param>
        /// <param name="Kt"> Такт</param>
        /// <param name="prevGrade"> Предыдущая нота</param>
        /// <returns> Старт ноты такта</returns>
        int First_Note_of_Tact(int Nmel, int Kt, int prevGrade)
        {
            // A tact number of 8 or more means the first tact of the next period, wrapped around
            // the melody count.
            if (Kt >= 8) {
                Kt %= 8; Nmel = (Nmel + 1) % Nmelodies;
            }
            int Harmonic = AuxPeriod[Nmel].Harmonic_Struct[Kt];
            int First = 0;
            // Takes the note nearest the previous one whose degree matches the tact's harmony,
            // then moves it by octaves into the register.
            First = Nearest_Base_Note(prevGrade, Harmonic);

            int Lowest = Lowest_for_Tact(Kt);
            while (First < Lowest) {
                First += 7;
            }
            while (First > (Lowest + diapasone)) {
                First -= 7;
            }
            return First;
        }



        /// <summary>
        /// Последняя нота такта, которая относится к такту
        /// </summary>
        /// <param name="Nmel"> Период</param>
        /// <param name="Kt"> Такт</param>
        /// <returns> Последняя нота такта</returns>
        int[] Find_Last_Note(int Nmel, int Kt)
        {
            int[] ret = new int[2];
            int PreLength = 0;
            // Pickup notes sit at the end of the Grade array; their count is skipped only when the
            // pickup was actually attached, mirroring the choices in Tact_Changed.
            if (AuxPeriod[Nmel].AddedPreTact[Kt])
            {

                if (Kt < 7)
                {
                    if (AuxPeriod[Nmel].HasPreTact[Kt + 1])
                    {
                        PreLength = AuxPeriod[Nmel].PreTact.Length;
                    }
                }
                else
                {
                    PreLength = AuxPeriod[(Nmel - 1 + Nmelodies) % Nmelodies].PreTact.Length;
                }
            }
            ret[0] = AuxPeriod[Nmel].Tacts[Kt].Grade[AuxPeriod[Nmel].Tacts[Kt].Grade.Length - 1 - PreLength];
            return ret;
        }





        /// <summary>
        /// Picks a degree for a cadence note, where N counts back from the last note. FullIdeal
        /// ends on degrees 4, 5 and 1. FullNonIdeal ends either on 3 after 5 or 4, or on 5 after 4.
        /// Half gives 4 or 5. Any other combination returns -1.
        /// </summary>
        int Choose_Cadance_Note(int n_grade, int N)
        {
            if (Type_Cadance == "FullIdeal")
            {
                if (N == 0)
                {
                    return Nearest_Base_Note(n_grade, 1);
                }
                else if (N == 1)
                {
                    return Nearest_Base_Note(n_grade, 5);
                }
                else if (N == 2)
                {
                    return Nearest_Base_Note(n_grade, 4);
                }
            }
            else if (Type_Cadance == "FullNonIdeal")
            {
                if (rand.Next(0, 2) == 0)
                {
                    if (N == 0)
                    {
                        return Nearest_Base_Note(n_grade, 3);
                    }
                    else if (N == 1)
                    {
                        if (rand.Next(0, 2) == 0)
                        {
                            return Nearest_Base_Note(n_grade, 5);
                        }
                        else
                        {
                            return Nearest_Base_Note(n_grade, 4);
                        }
                    };
                }

                else
                {
                    if (N == 0)
                    {
                        return Nearest_Base_Note(n_grade, 5);
                    }
                    else if (N == 1)
                    {
                        return Nearest_Base_Note(n_grade, 4);
                    }
                }
            }
            else if (Type_Cadance == "Half")
            {
                if (rand.Next(0, 2) == 0)
                {
                    return Nearest_Base_Note(n_grade, 4);
                }
                else
                {
                    return Nearest_Base_Note(n_grade, 5);
                }
            }
            return -1;
        }
        //----------------------------------
        /// <summary>
        /// Ближайшая нота (не обязательно верхняя или нижняя по тону)
        /// </summary>
        /// <param name="grade"> Прошлая нота</param>
        /// <param name="Value"> Ступень</param>
        /// <returns> Найденая нота такта</returns>
        int Nearest_Base_Note(int grade, int Value)
        {
            // Scans 14 degrees either way for the nearest note inside the register with the wanted
            // degree; because the comparison uses <=, a tie goes to the higher note. Example:
            // grade 30, Value 5, lowest 22, diapasone 19 gives candidates 26 and 33, and 33 wins
            // at distance 3. It returns 0 if nothing matches.
            int best = 99;
            int res = 0;
            for (int i = grade - 14; i <= grade + 14; i++)
            {
                if (i >= lowest && i <= lowest + diapasone && i % 7 == Value % 7 && System.Math.Abs(i - grade) <= best)
                {
                    res = i;
                    best = System.Math.Abs(i - grade);
                }
            }
            return res;
        }
        /// <summary>
        /// Возвращает вверх или вниз ближайшую ноту
        /// </summary>
        /// <param name="prev_grade"> Прошлая нота</param>
        /// <param name="Value"> Ступень</param>
        /// <param name="sign"> Величина сдвига</param>
        /// <returns> Найденая нота такта</returns>
        int Signed_Base_Note(int prev_grade, int Value, int sign)
        {
            // Walks from prev_grade one degree at a time in the given direction until the degree
            // matches; a sign of 0 picks the direction at random. Example: 10 with Value 5 and
            // sign 1 goes 11, then 12, and returns 12.
            if (sign == 0)
            {
                sign = 1 - 2 * rand.Next(0, 2);
            }
            int ret = prev_grade;
            while (System.Math.Abs(ret % 7) != Value % 7)
            {
                ret += sign;
            }
            return ret;
        }
        //-------------------------------------
        //--------Добавление Пре-Тактов к Ритмам-----------
        void Add_Rhytm_Pretacts()
        {
            // Tact j is shortened when tact j + 1 has a pickup. Tact 7 is always shortened, using
            // the pickup of the period before this one (wrapped around).
            for (int i = 0; i < Nmelodies; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (j < 7) //обычное добавление
                    {
                        if (AuxPeriod[i].HasPreTact[j + 1])
                        {
                            AuxPeriod[i].Tacts[j] = Apply_Rhytm_PreTact(AuxPeriod[i].Tacts[j], AuxPeriod[i].PreTact);
                        }
                    }
                    else
                    {
                        AuxPeriod[i].Tacts[j] = Apply_Rhytm_PreTact(AuxPeriod[i].Tacts[j], AuxPeriod[(i - 1 + Nmelodies) % Nmelodies].PreTact);
                    }
                }
            }
        }
        /// <summary>
        /// Rhytm holds two ints per note, so Length / 2 is the note count; column 0 is the
        /// duration.
        /// </summary>
        Tact Apply_Rhytm_PreTact(Tact T, int[] preTact)
        {
            Tact TA = T;
            int[,] new_rhytm = null;
            int preLength = 0;
            int PreDur = 0;
            int[] new_grade;


            if (preTact != null)
            {
                for (int p = 0; p < preTact.Length; p++)
                {
                    PreDur += preTact[p];
                }
                preLength = preTact.Length;
            }

            if (preTact != null)
            {
                int new_Length = T.Rhytm.Length / 2;
                int d = 0;
                int last_dur = T.Rhytm[new_Length - 1, 0];
                // Trailing notes that fit entirely inside the pickup duration are dropped, then
                // the last kept note is shortened by the remainder. Example: durations 2, 2, 2, 2
                // with pickup 1, 1 (sum 2) drop one note, giving 2, 2, 2, 1, 1.
                while (last_dur <= PreDur - d)
                {
                    d += (T.Rhytm[(new_Length - 1), 0]);
                    new_Length--;
                    last_dur = T.Rhytm[(new_Length - 1), 0];
                }
                int last = PreDur - d;
                new_rhytm = new int[new_Length + preLength, 2];
                for (int i = 0; i < (new_Length + preLength); i++)
                {
                    if (i < (new_Length - 1))
                    {
                        new_rhytm[i, 0] = T.Rhytm[i, 0];
                    }
                    else if (i == new_Length - 1)
                    {
                        new_rhytm[i, 0] = (T.Rhytm[i, 0] - last);
                    }
                    else if (preLength != 1)
                    {
                        new_rhytm[i, 0] = 1;
                    }
                    else
                    {
                        new_rhytm[i, 0] = 2;
                    }
                }
            }

            // Grade is replaced with a zero-filled array matching the new note count, and the
            // durations are rebuilt from the new rhythm.
            new_grade = new int[new_rhytm.Length / 2];
            TA.Rhytm = new_rhytm;
            TA.Grade = new_grade;
            TA.Create_duration();
            return TA;

        }        //---------------

        /// <summary>
        /// Fills the pickup notes at the end of the tact with random steps from the tact's last
        /// melody note, retrying until every pickup note is in the register and the last one
        /// relates to the next tact's start as the branch requires.
        /// </summary>
        Tact Apply_Grade_PreTact(Tact T, int[] preTact, int nextGrade, int nextDur)
        {
            Tact TA = T;
            int[,] new_rhytm = T.Rhytm;
            int[] new_grade = null;
            int PreDur = 0;
            // The rhythm is assumed to already include the pickup slots, so the melody part is the
            // note count minus the pickup length.
            int new_Length = T.Rhytm.Length / 2 - preTact.Length;
            if (preTact != null)
            {
                for (int p = 0; p < preTact.Length; p++)
                {
                    PreDur += preTact[p];
                }
            }

            new_grade = new int[new_rhytm.Length / 2];
            bool isBadPreTact = false;
            // With chance 1 in 2, and only when the next tact's first note is longer than the
            // pickup's last note, the pickup ends with a leap. It takes steps of 1 to 7, and its
            // last note must be at least 4 degrees from the next start and not a whole number of
            // octaves away.
            if (rand.Next(0, 2) == 0 && PreDur != 0 && nextDur > new_rhytm[new_grade.Length - 1, 0]) {
                bool funcRes;
                do {
                    isBadPreTact = false;
                    for (int i = 0; i < new_rhytm.Length / 2; i++) {
                        if (i <= new_Length - 1) {
                            new_grade[i] = T.Grade[i];
                        }
                        else {
                            new_grade[i] = new_grade[i - 1] + (1 - 2 * rand.Next(0, 2)) * (rand.Next(1, 8));
                        }
                        if ((new_rhytm.Length / 2 - i - 1) < preTact.Length) {
                            if (new_grade[i] < lowest || new_grade[i] > lowest + diapasone) {
                                isBadPreTact = true;
                            }
                        }
                    }
                    if (PreDur == 0) {
                        break;
                    }
                    // For the leap branch a retry is needed when the distance is under 4 or a
                    // multiple of 7.
                    funcRes = System.Math.Abs(nextGrade - new_grade[new_grade.Length - 1]) < 4 || System.Math.Abs(nextGrade - new_grade[new_grade.Length - 1]) % 7 == 0;
                }
                while (funcRes || isBadPreTact);

                isJump = true;
            }
            else {
                bool funcRes;
                do {

                    isBadPreTact = false;
                    for (int i = 0; i < new_rhytm.Length / 2; i++) {
                        if (i <= new_Length - 1) {
                            new_grade[i] = T.Grade[i];
                        }
                        else {
                            // In the step branch, steps are 1 to 5, and the pickup's last note
                            // must be within 3 degrees of the next start without matching it or
                            // lying an octave away. In this case isJump stays false.
                            new_grade[i] = new_grade[i - 1] + (1 - 2 * rand.Next(0, 2)) * (rand.Next(1, 6));
                        }
                        if ((new_rhytm.Length / 2 - i - 1) < preTact.Length) {
                            if (new_grade[i] < lowest || new_grade[i] > lowest + diapasone) {
                                isBadPreTact = true;
                            }
                        }
                    }
                    if (PreDur == 0) {
                        break;
                    }
                    funcRes = System.Math.Abs(nextGrade - new_grade[new_grade.Length - 1]) >= 4 || System.Math.Abs(nextGrade - new_grade[new_grade.Length - 1]) % 7 == 0;
                }
                while (funcRes || isBadPreTact);

                isJump = false;
            }
            TA.Grade = new_grade;
            return TA;
        }
        //-----------Регистр о Октавах--------------
        /// <summary>
        /// Регистр для такта
        /// </summary>
        /// <param name="Kt"> Такт</param>
        /// <returns> Регистр</returns>
        int Lowest_for_Tact(int Kt)
        {
            // Returns the shared register floor unchanged for every tact.
            return lowest;
        }
        //---------------------------------------------
        /// <summary>
        /// Создать гамму
        /// </summary>
        /// <param name="type"> Тип гаммы</param>
        public void Create_Gamma(string type)
        {
            // Builds a table of cumulative semitones per scale degree from a 7-step pattern
            // repeated up the table. For major, Gamma starts 0, 2, 4, 5, 7, 9, 11, 12, so the
            // 6-semitone test in CreateTactIntervals is measured in this table.
            int[] tones = new int[99];
            if (type == "N_major")
            {
                tones[0] = 2;
                tones[1] = 2;
                tones[2] = 1;
                tones[3] = 2;
                tones[4] = 2;
                tones[5] = 2;
                tones[6] = 1;
            }
            else if (type == "N_minor")
            {
                tones[0] = 2;
                tones[1] = 1;
                tones[2] = 2;
                tones[3] = 2;
                tones[4] = 1;
                tones[5] = 2;
                tones[6] = 2;
            }
            // Copies the step pattern every 7 entries so that degree n + 7 is 12 semitones above
            // degree n.
            for (int j = 7; j < tones.Length - 1; j++)
            {
                tones[j] = tones[j - 7];
            }
            Gamma = new int[tones.Length];
            Gamma[0] = 0;
            for (int j = 1; j < Gamma.Length - 1; j++)
            {
                Gamma[j] = Gamma[j - 1] + tones[j - 1];
            }
        }

        /// <summary>
        /// Создание гармонизации
        /// </summary>
        /// <param name="Nmel"> Мелодия</param>
        /// <param name="Kt"> Такт</param>
        public void Create_Harmonization(int Nmel, int Kt)
        {
            string cadence;
            // Only odd tacts carry a cadence, matching the cadence selection in Tact_Changed.
            if (Kt % 2 == 1)
            {
                cadence = AuxPeriod[Nmel].Cadances[(Kt / 2)];
            }
            else
            {
                cadence = "";
            }
            AuxPeriod[Nmel].Tacts[Kt].Nperiod = Nmel;
            AuxPeriod[Nmel].Tacts[Kt].Create_Harmonization(Kt, cadence);
        }


        //-----------Гармонизация-------------
        /// <summary>
        /// Создаём партии для гармонизации
        /// </summary>
        public void Create_Parties()
        {
            // Each generator prepares its patterns before Change_Parties asks them for tacts.
            R1.Count_party();
            R2.Count_party();
            D.Count_Party();
            B.Count_party();
            P.Count_party();

            bass_orient = 0;
            int NK = 6;
            int Nstep = 4;
            // A 6 by 4 by 4 table filled with -1.
            Presence = new int[NK][][];
            for (int i = 0; i < NK; i++)
            {
                Presence[i] = new int[Nstep][];
                for (int j = 0; j < Nstep; j++)
                {
                    Presence[i][j] = new int[Nstep];
                    for (int k = 0; k < Nstep; k++)
                    {
                        Presence[i][j][k] = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Изменить партии
        /// </summary>
        /// <param name="Kmel"> Мелодия</param>
        /// <param name="Ktact"> Такт</param>
        public void Change_Parties(int Kmel, int Ktact)
        {
            // The melody row is rebuilt from the tact's rhythm only when the melody part is
            // active.
            if (Intensity[0] != 0)
            {
                Check_Set(Kmel, Ktact);
            }
            int[] Curi = new int[2];

            for (int i = 0; i < 2; i++)
            {
                // Derives the level asked of the rhythm generators. Example: Intensity[1] = 2 with
                // Intensity[0] = 1 gives min(3, 3) = 3. Intensity[2] = 1 with Intensity[0] = 3
                // gives min(2, -1) = -1, lifted to 1 by the sign. A nonzero part keeps at least
                // level 1.
                Curi[i] = System.Math.Max(System.Math.Sign(Intensity[i + 1]), System.Math.Min(Intensity[i + 1] + 1, 2 * Intensity[i + 1] - Intensity[0]));
            }

            for (int n = 1; n <= 2; n++)
            {
                // Level is capped at 4 before asking R1 and R2; rows 1 and 2 combine both patterns
                // according to the player's orientation.
                var Cboolhor = R1.Get_party(Ktact, System.Math.Min(4, Curi[n - 1]));
                var Cboolvert = R2.Get_party(Ktact, System.Math.Min(4, Curi[n - 1]));
                Check_Mesh[n] = Rhytm_from_Mesh(Cboolhor, Cboolvert, n);
            }
            Disperse_Drums_Intens();
            // Row 1 is then replaced by notes added around the melody row, so it holds only
            // positions the melody does not already use.
            Check_Mesh[1] = Symmetrize_Party(Check_Mesh[0], Intensity[1]);
            Check_Mesh[3] = P.Get_party(Ktact, Intensity[3]);
            Check_Mesh[4] = B.Get_party(Ktact, Intensity[4]);
            Check_Mesh[5] = D.Get_Party(Ktact, Intensity[5], 0);
            Check_Mesh[6] = D.Get_Party(Ktact, Intensity[6], 1);
            Check_Mesh[7] = D.Get_Party(Ktact, Intensity[7], 2);
            // Row 4 is assigned twice; it ends with the Filter_Bass result built from the rhythm
            // patterns at the bass level.
            Check_Mesh[4] = Filter_Bass(R1.Get_party(Ktact, Intensity[4]), R2.Get_party(Ktact, Intensity[4]));
        }

        /// <summary>
        /// Создаёт симметрию
        /// </summary>
        /// <param name="party"> Партия</param>
        /// <param name="nnotes"> Количество нот</param>
        /// <returns> Добавленные симметричные ноты</returns>
        public bool[] Symmetrize_Party(bool[] party, int nnotes)
        {

            // Works on a copy and, at the end, returns only positions that were off in the input.
            bool[] part = YaMath.CopyBoolArray(party, 0, 0);
            int n = Get_N_Notes(party, false);
            int l = n;
            // Target total is the current count plus nnotes, capped at 8 steps.
            int N_max = System.Math.Min(8, n + nnotes);
            int[] order;
            order = new int[] { 1, 2, 3, 4, 5, 6, 7 };
            order = YaMath.ShuffleArray(order, rand);
            // An empty input with notes requested is seeded at step 0, which is then reported as
            // added.
            if (n == 0 && nnotes > 0)
            {
                part[0] = true; l++;
            }
            // Each pass tries step 0 and then steps 1 to 7 in shuffled order, adding up to two
            // notes around the first on-step it can extend, and restarts until the target is
            // reached.
            while (l < N_max)
            {
                nnotes = (N_max - l);
                for (int d = 0; d < 8; d++)
                {
                    int k = 0;
                    if (d > 0)
                    {
                        k = order[d - 1];
                    }
                    int side = 1 - 2 * rand.Next(0, 2);
                    // il is the step half a bar away (4 steps); ir and jr are its neighbours on a
                    // randomly chosen side. Example: k = 1, side = 1 gives il 5, ir 6 and jr 4.
                    int il = (k + 4) % 8;
                    int ir = (k + 4 + side) % 8;
                    int jr = (k + 4 - side) % 8;
                    if (part[k])
                    {
                        if (part[il])
                        {

                            // When the opposite step is already on, the steps two away from it are
                            // filled, both if possible.
                            if (!part[(il + 2 * side + 8) % 8] && !part[(il - 2 * side + 8) % 8])
                            {
                                part[(il + 2 * side + 8) % 8] = true;
                                part[(il - 2 * side + 8) % 8] = true;
                                l += 2;
                                break;
                            }
                            else
                            if (!part[(il + 2 * side + 8) % 8])
                            {
                                part[(il + 2 * side + 8) % 8] = true;
                                l++;
                                break;
                            }
                            else if (!part[(il - 2 * side + 8) % 8])
                            {
                                part[(il - 2 * side + 8) % 8] = true;
                                l++;
                                break;
                            }
                        }
                        // A neighbour pair is added only when at least two notes are still wanted.
                        if (!part[ir] && !part[jr] && nnotes >= 2)
                        {
                            part[ir] = true;
                            part[jr] = true;
                            l += 2;
                            break;
                        }
                        if (!part[il])
                        {
                            part[il] = true;
                            l++;
                            break;
                        }
                        if (!part[ir])
                        {
                            part[ir] = true;
                            l++;
                            break;
                        }
                        if (!part[jr])
                        {
                            part[jr] = true;
                            l++;
                            break;
                        }
                    }
                }
            }
            // Example: input with only step 0 and nnotes 1 adds step 4, and the result holds step
            // 4 alone.
            bool[] part2 = new bool[8];
            for (int s = 0; s < 8; s++)
            {
                part2[s] = (part[s] && !party[s]);
            }
            return part2;
        }

        /// <summary>
        /// Ритм из Меша
        /// </summary>
        /// <param name="Hor">Гор</param>
        /// <param name="Vert">Вер</param>
        /// <param name="Kloop">Номер партии</param>
        /// <returns> Ритм из меша</returns>
        public bool[] Rhytm_from_Mesh(bool[] Hor, bool[] Vert, int Kloop)
        {
            bool[] ret = new bool[8];
            // Kloop is 1-based for the caller; Rh_orient is read 0-based. An orientation of 0
            // takes Hor, 1 takes Vert and 2 takes their union; other values yield no notes.
            Kloop -= 1;

            for (int i = 0; i < 8; i++)
            {
                bool is_NoteExist = false;
                if (player.Rh_orient[Kloop] == 0 || player.Rh_orient[Kloop] == 2) //Горизонтальное сложение масок
                {
                    if (Hor[i])
                    {
                        is_NoteExist = true;
                    }
                }
                if (player.Rh_orient[Kloop] == 1 || player.Rh_orient[Kloop] == 2) //Вертикальное сложение масок
                {
                    if (Vert[i])
                    {
                        is_NoteExist = true;
                    }
                }

                ret[i] = is_NoteExist;
            }
            return ret;

        }
        /// <summary>
        /// Получить Партию баса из Меша
        /// </summary>
        /// <param name="Hor"> Горизонталь</param>
        /// <param name="Vert"> Вертикаль</param>
        /// <returns> Партия баса</returns>
        public bool[] Filter_Bass(bool[] Hor, bool[] Vert)
        {
            bool[] ret = new bool[8];
            for (int i = 0; i < 8; i++)
            {
                // Bass notes are placed only on even steps, the main beats.
                if (i % 2 == 1)
                {
                    ret[i] = false;
                }
                else if (bass_orient == 0)
                {
                    // Following the chosen pattern, a beat is on, except with chance 1 in 3 it
                    // instead copies the other pattern two steps later.
                    if (Hor[i])
                    {
                        if (rand.Next(0, 3) == 0)
                        {
                            ret[i] = Vert[(i + 2) % 8];
                        }
                        else
                        {
                            ret[i] = true;
                        }
                    }

                }
                else if (Vert[i])
                {
                    if (rand.Next(0, 3) == 0)
                    {
                        ret[i] = Hor[(i + 2) % 8];
                    }
                    else
                    {
                        ret[i] = true;
                    }
                }

            }
            return ret;
        }
        /// <summary>
        /// Получить Ритм Barabani из Меша
        /// </summary>
        /// <param name="kick"> Kick</param>
        /// <param name="snare"> Snare</param>
        /// <param name="hat"> Hat</param>
        /// <param name="n"> Кол-во нот</param>
        /// <param name="L"> Результирующая длина массива Барабанов</param>
        /// <returns> Партия барабанов</returns>
        public int[] Drums_from_Mesh(int kick, int snare, int hat, int n, int L)
        {
            // Builds hit flags from the drum level in Intensity[5]; at level 0 or below, all L
            // slots stay zero.
            int pres = Intensity[5];
            int[] ret = new int[L];
            if (pres > 0) {
                for (int i = 0; i < L; i++) {
                    ret[i] = 0;
                }
                // Slot 0 carries the kick, slot 1 the snare from level 3 and up, and slot 2 the
                // hat from level 2 and up.
                if (kick == 1) {
                    ret[0] = 1;
                }
                if (pres > 1) {
                    if (pres > 2 && snare == 1) {
                        ret[1] = 1;
                    }
                    // Without a hat, slot 3 may be added with chance 1 in 3 when n is at least 8
                    // and n % 4 is 2, for example n = 10.
                    if (hat == 1) {
                        ret[2] = 1;
                    }
                    else if (n >= 8 && rand.Next(0, 3) == 0 && n % 4 == 2) {
                        ret[3] = 1;
                    }
                }
                if (pres < -3 && L > 3 && n % 8 == 4) { //Проигрываем синкопу
                    ret[4] = 1;
                    ret[2] = 0;
                    ret[1] = 0;
                    ret[0] = 0;
                }
            }
            return ret;
        }

        /// <summary>
        /// Заполнить меш мелодии по такту
        /// </summary>
        /// <param name="Kmel">Мелодия</param>
        /// <param name="Ktact"> Такт</param>
        public void Check_Set(int Kmel, int Ktact)
        {
            Period Per = AuxPeriod[Kmel];
            int len = 0;
            int n_pos = 0;
            // Clears the melody row, then marks each note onset by summing durations. Example:
            // durations 2, 2, 2, 2 mark steps 0, 2, 4 and 6.
            for (int i = 0; i < 8; i++)
            {
                Check_Mesh[0][i] = false;
            }
            for (int i = 0; i < Per.Tacts[Ktact].Grade.Length; i++)
            {
                Check_Mesh[0][n_pos] = true;
                n_pos += Per.Tacts[Ktact].Rhytm[i, 0];
                len++;
            }
        }
        /// <summary>
        /// Установить интенсивность
        /// </summary>
        /// <param name="Kloop"> Установка по номеру (0-7) </param>
        /// <param name="I"> Интенсивность </param>
        public void Set_Intensity(int Kloop, double I)
        {
            // Writes the truncated level into Intensity_Next[Kloop]; nothing audible changes until
            // Switch_Intensity.
            for (int i = 0; i < Nloop; i++)
            {
                Intensity_Next[Kloop] = ((int)I);
            }
        }
        /// <summary>
        /// Обменять следующей на текущую
        /// </summary>
        public void Switch_Intensity()
        {
            // Copies slots 0 to 5, then rebuilds drum slots 6 and 7 from slot 5.
            for (int i = 0; i < 6; i++)
            {
                Intensity[i] = Intensity_Next[i];
            }
            Disperse_Drums_Intens();
        }
        /// <summary>
        /// Распределить интенсивность барабанов
        /// </summary>
        public void Disperse_Drums_Intens()
        {
            // Next with equal bounds returns that bound, so both drum slots receive Intensity[5]
            // clamped to 0 to 4; the loop repeats until the two add up to twice Intensity[5].
            int pres = Intensity[5];
            do
            {
                for (int i = 6; i < 8; i++)
                {
                    Intensity[i] = rand.Next(pres, pres);
                    Intensity[i] = System.Math.Min(4, Intensity[i]);
                    Intensity[i] = System.Math.Max(0, Intensity[i]);
                }
            } while (Intensity[6] + Intensity[7] != (2 * pres));
        }
        /// <summary>
        /// Интенсивность из движения
        /// </summary>
        /// <param name="peak">Пик</param>
        public void Intensity_from_movement(double peak)
        {
            // Caps the level at 4, truncates it, and applies it to the first rhythm part, the bass
            // and the drums, switching at once.
            peak = System.Math.Min(peak, 4);
            Intensity_Next[1] = (int)peak;
            Intensity_Next[4] = (int)peak;
            Intensity_Next[5] = (int)peak;
            Switch_Intensity();
        }
        /// <summary>
        /// Получить инструменты для партии
        /// </summary>
        /// <param name="Nelem">Номер элемента</param>
        /// <returns> Список Партий по инструмантам</returns>
        public string[] Instrument_for_party(int Nelem)
        {
            // Part 0 gets seven options, parts 1 and 2 get five, part 3 five, part 4 one, and any
            // other number gets an empty array.
            List<string> ret = new List<string>();
            if (Nelem == 0)
            {
                ret.Add("Piano_1-8");
                ret.Add("Violin_vib_3-5");
                ret.Add("Cello_3-5");
                ret.Add("Flute_3-6");
                ret.Add("Sax_vib_3-6");
                ret.Add("Vocal/ooo_1-4");
                ret.Add("Vocal/uuu_1-4");
            }
            else if (Nelem <= 2)
            {
                ret.Add("Piano_1-8");
                ret.Add("Violin_vib_3-5");
                ret.Add("Cello_3-5");
                ret.Add("Vocal/ooo_1-4");
                ret.Add("Vocal/uuu_1-4");
            }
            else if (Nelem == 3)
            {
                ret.Add("Vocal/oia_1-4");
                ret.Add("Cello_3-5");
                ret.Add("Vocal/ooo_1-4");
                ret.Add("Vocal/uuu_1-4");
                ret.Add("Trumpet_vib_3-5");
            }
            else if (Nelem == 4)
            {
                ret.Add("Contrabass_1-4");
            }
            return ret.ToArray();
        }
        /// <summary>
        /// Получить кол-во нот в партии
        /// </summary>
        /// <param name="Party">Партия</param>
        /// <param name="OnlyMain">Только основные доли</param>
        /// <returns> Количество нот</returns>
        public int Get_N_Notes(bool[] Party, bool OnlyMain)
        {
            int ret = 0;
            for (int i = 0; i < Party.Length; i++)
            {
                if (Party[(i)])
                {
                    // With OnlyMain set, only even steps are counted: steps 0, 1 and 4 on give 2
                    // instead of 3.
                    if (i % 2 == 0 || (i % 2 == 1 && !OnlyMain))
                    {
                        ret += 1;
                    }
                }
            }
            return ret;
        }
        //-----------------------------------
    }
    //--------------------------------------
}
