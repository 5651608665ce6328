using System;

namespace AutoMusic
{
    /// <summary>
    /// Holds one bar: its rhythm, scale degrees and frequencies, plus the four-voice chords chosen
    /// for it. Chord data is stored in field.AuxPeriod[Nperiod] indexed by Ntact, so Nperiod and
    /// Ntact must be set before harmonizing.
    /// </summary>
    public class Tact
    {
        //Common initial data for all tacts---------------------------------
        public Random rand = new Random();
        private int octave;

        private int maxFreq = 44100;
        private double semitoneRatio = 1.0595; //Relation of frequences of semitones
        public int Nperiod; //Number of the period to which this tact belongs
        public int Ntact; //Number of this tact at index
        private char alter;
        public int[] HT; //Harmonies
        public int[,] Colors;
        public double F0; //frequency of fundamental tone of the tact in Hz
        public int Dur; //sum of notes durations in the tact
        public int min_dur; //minimum duration of a note in the tact
        private int Nharm;
        public int player; // 1 - the first one, 2 - the second one
        public double[] F; //an array of frequencies of all notes within the tact

        public int[,] dur; //Matrix of durations, first index - number of note, second - value (duration in 1/16 = [0], position (codebar) in the tact [1])
        public int[] Grade; // degrees of notes in the tact
        public int[] Intervals; //the differences of degrees of notes
        public int[,] Rhytm; 	//Matrix of durations, first index - number of note, second - value (duration in 1/16 = [0], position (codebar) in the tact [1]) before multiplication by the number of the tact
        		
        public int LPreTact; //number of notes in the pretact
        public int Tsize; 	// sum of note durations in the tact before multiplication by the number of the tact
        public int F_Tsize; // size of the tact
        public int[] dist; 	//an array of coordinates of each note from the beginning of the tact before multiplication by the number of the tact
        //(in the beginning of the tact it is zero)

        //------Chordal Harmonization------
        public int[,] dur_chord; 	//Matrix of durations of chords
        public int[][] Intervals_chord; //Matrix of frequencies of overtones of chords
        public double[][,] tembre_chord; 	//A three - dimentional array of the timbre of each overtone in each chord.
                                    // The order of indexes - an index of the chord, the index of the overtone, the index of the overtone (0 - volume, 1 - difference in frequency with the root of the overtone, 2- damping in period mode, 3 - damping in zero-frequency mode
        public double[][] F_chord = new double[3][]; //An array of frequencies of fundamental tones of chords

        public int[] Rhytm_chord; //Durations of chords Matrix
        public int[] dist_chord; //Indexes of durations of chords Matrix

        private int[][] TableHarm;
        private int q_chord;
        public Field field;

        /// <summary>
        /// Reseeds rand, stores the shared field and builds TableHarm; call this before
        /// Create_Harmonization, because Chord_from_Code and Find_W0_in_Table read TableHarm.
        /// </summary>
        public void Initialize(int dur, Field e_field)
        {
            rand = new Random();
            field = e_field;
            min_dur = dur;
            Table_Harm_Fill();
        }

        /// <summary>
        /// Maps a diatonic degree (1 = C of octave 1, 8 = C of octave 2) to Hz. Example: grade 12
        /// gives octave 2 and n = 5, so st = 7 and the result is 16.35 * 4 * 1.0595^7, about 98 Hz.
        /// A sharp or flat moves st by one semitone.
        /// </summary>
        public double Set_Tonique(int grade, char ialter)
        {
            //Установка частоты основного тона
            //grade - основной тон
            //ialter - знак альтерации основного тона
            //****************************************************
            int st = 0;
            // Integer division over 7 degrees per octave; grade 1..7 gives octave 1, 8..14 gives
            // octave 2. A grade below 1 does not fall into any case, so st stays 0.
            octave = (grade - 1) / 7 + 1;
            int n = (grade - 1) % 7 + 1;
            alter = ialter;
            switch (n)
            {
                case 1:
                    st = 0; //C
                    break;
                case 2:
                    st = 2; //D
                    break;
                case 3:
                    st = 4; //E
                    break;
                case 4:
                    st = 5; //F
                    break;
                case 5:
                    st = 7; //G
                    break;
                case 6:
                    st = 9; //A
                    break;
                case 7:
                    st = 11; //H
                    break;
            }
            if (alter == '#')
            {
                st++;
            }
            else if (alter == 'b')
            {
                st--;
            }
            // semitoneRatio is a rounded twelfth root of 2, so high semitone counts drift slightly
            // sharp or flat of equal temperament.
            return 16.35 * Math.Pow(2, octave) * Math.Pow(semitoneRatio, st);
        }

        /// <summary>
        /// Copies Rhytm into dur, sums the unscaled lengths into Dur, then scales dur by min_dur.
        /// Dur is summed before the multiplication, so it stays in rhythm units and not in min_dur
        /// units.
        /// </summary>
        public void Create_duration()
        {
            //Установка длительностей нот из заготовленного ритма
            int size = Rhytm.Length / 2; //Rhytm is a full set of durations for this tact before multiplying by min_dur

            dur = new int[size, 2];
            for (int i = 0; i < size; i++)
            {
                dur[i, 0] = Rhytm[i, 0];
                dur[i, 1] = Rhytm[i, 1];
            }

            Dur = 0;
            for (int i = 0; i < dur.Length / 2; i++)
            {
                Dur += dur[i, 0];
                dur[i, 0] *= min_dur; //min_dur - is a duration of the smallest note in the tact
            }
            // dist[i] is the start of note i in unscaled units. Example: lengths 2,1,1 give dist
            // 0,2,3. Indexing dist[0] fails when Rhytm has no rows.
            dist = new int[Rhytm.Length / 2];
            dist[0] = 0;
            for (int i = 1; i < Rhytm.Length / 2; i++)
            {
                dist[i] = dist[i - 1] + Rhytm[i - 1, 0];
            }
        }

        /// <summary>
        /// Fills F with 90 frequencies starting from F0, one for each entry of field.Gamma, whose
        /// entries are semitone offsets. It also rebuilds dist, so any scaling Multiply_Dur applied
        /// to dist is lost when this runs afterwards.
        /// </summary>
        public void Create_Freq()
        {
            //Установка частот тона
            F0 = 32.705; //Частота ноты "До" первого периода 1-й мелодии
            // field.Gamma must have at least 90 entries.
            F = new double[90];
            for (int j = 0; j < 90; ++j)
            {
                F[j] = F0 * Math.Pow(semitoneRatio, field.Gamma[j]);
            }
            dist = new int[Rhytm.Length / 2];
            dist[0] = 0;
            for (int i = 1; i < Rhytm.Length / 2; i++)
            {
                dist[i] = dist[i - 1] + Rhytm[i - 1, 0];
            }
        }

        /// <summary>
        /// Grade and Rhytm get their own copies, but dur, F, Colors, HT and dist are shared
        /// references with T. Changing one of those in place affects both bars; for example,
        /// Multiply_Dur on the copy also scales T's dur and dist.
        /// </summary>
        public void Copy_tact(Tact T)
        {
            //Полное копирование такта T
            if (T.Grade != null)
            {
                Grade = new int[T.Grade.Length];
                for (int i = 0; i < Grade.Length; i++)
                {
                    Grade[i] = T.Grade[i];
                }
            }

            if (T.Rhytm != null)
            {
                Rhytm = new int[T.Rhytm.Length / 2, 2];
                for (int i = 0; i < Rhytm.Length / 2; i++)
                    for (int j = 0; j < 2; j++)
                    {
                        Rhytm[i, j] = T.Rhytm[i, j];
                    }
            }

            dur = T.dur;
            F = T.F;
            Dur = T.Dur;
            Tsize = T.Tsize;
            Colors = T.Colors;
            min_dur = T.min_dur;
            HT = T.HT;
            dist = T.dist;
        }

        /// <summary>
        /// Scales note lengths by K. dur and dist must have at least as many rows as Rhytm. Because
        /// dur and dist can be shared through Copy_tact, this can also change another bar's values.
        /// </summary>
        public void Multiply_Dur(int K)
        {
            for (int i = 0; i < Rhytm.Length / 2; i++)
            {
                Rhytm[i, 0] *= K;
                dur[i, 0] *= K;
                dist[i] *= K;
            }
        }

        /// <summary>
        /// Builds 8 rows of 23 absolute degrees. Each two-digit code is read as octave * 7 +
        /// degree; for example, 34 becomes 3 * 7 + 4 = 25. Only the first 23 of the 24 codes in
        /// each source array are used.
        /// </summary>
        private void Table_Harm_Fill()
        {
            TableHarm = new int[8][];
            for (int j = 0; j < 8; j++)
            {
                TableHarm[j] = new int[23];
            }

            int[] aa = { 1, 2, 4, 6, 11, 12, 14, 16, 21, 22, 24, 26, 31, 32, 34, 36, 41, 42, 44, 46, 51, 52, 54, 56 }; //всё трезвучие
            // Rows with -1 padding produce -4 entries after conversion (-1 / 10 = 0 and -1 % 10 =
            // -1, because C# truncates toward zero). A W0 that is negative could therefore match
            // these padding entries.
            int[] bb = { 1, 3, 5, 11, 13, 15, 21, 23, 25, 31, 33, 35, 41, 43, 45, 51, 53, 55, -1, -1, -1, -1, -1, -1 }; //основное трезвучие-1
            int[] cc = { 2, 4, 6, 12, 14, 16, 22, 24, 26, 32, 34, 36, 42, 44, 46, 52, 54, 56, -1, -1, -1, -1, -1, -1 }; //основное трезвучие-2
            int[] dd = { 3, 5, 7, 13, 15, 17, 23, 25, 27, 33, 35, 37, 43, 45, 47, 53, 55, 57, -1, -1, -1, -1, -1, -1 }; //обращение   трезвучия
            int[] ee = { 1, 4, 6, 11, 14, 16, 21, 24, 26, 31, 34, 36, 41, 44, 46, 51, 54, 56, -1, -1, -1, -1, -1, -1 }; //Q7 основное-1
            int[] ff = { 2, 5, 7, 12, 15, 17, 22, 25, 27, 32, 35, 37, 42, 45, 47, 52, 55, 57, -1, -1, -1, -1, -1, -1 }; //Q7 основное-2
            int[] gg = { 1, 3, 6, 11, 13, 16, 21, 23, 26, 31, 33, 36, 41, 43, 46, 51, 53, 56, -1, -1, -1, -1, -1, -1 }; //doperoteted Q2 4-64, 2-64
            int[] hh = { 2, 4, 5, 7, 12, 14, 15, 17, 22, 24, 25, 27, 32, 34, 35, 37, 42, 44, 45, 47, 52, 54, 55, 57 }; //doperoteted Q2 4-6-7, 2-5-7, some of other possible chords of minor

            for (int j = 0; j < 8; j++)
            {
                for (int i = 0; i < 23; i++)
                {
                    switch (j)
                    {
                        case 0:
                            TableHarm[j][i] = aa[i] / 10 * 7 + aa[i] % 10;
                            break;
                        case 1:
                            TableHarm[j][i] = bb[i] / 10 * 7 + bb[i] % 10;
                            break;
                        case 2:
                            TableHarm[j][i] = cc[i] / 10 * 7 + cc[i] % 10;
                            break;
                        case 3:
                            TableHarm[j][i] = dd[i] / 10 * 7 + dd[i] % 10;
                            break;
                        case 4:
                            TableHarm[j][i] = ee[i] / 10 * 7 + ee[i] % 10;
                            break;
                        case 5:
                            TableHarm[j][i] = ff[i] / 10 * 7 + ff[i] % 10;
                            break;
                        case 6:
                            TableHarm[j][i] = gg[i] / 10 * 7 + gg[i] % 10;
                            break;
                        case 7:
                            TableHarm[j][i] = hh[i] / 10 * 7 + hh[i] % 10;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the target bar length and the bar size, then builds the rhythm. Tsize must be set
        /// before Create_Rhytm, which reads it and then extends it.
        /// </summary>
        public void Rhytm_Set(int e_Tsize, int[] RhytmicGroup, int LastNote, int[] PreTact, int eF_Tsize, int[] Ext_Rhytm)
        {
            //Установка ритма темы
            //Tsize - суммарная длительность нот темы в сотых долях секунды
            F_Tsize = eF_Tsize;
            Tsize = e_Tsize;
            Create_Rhytm(RhytmicGroup, LastNote, PreTact, Ext_Rhytm);
        }

        /// <summary>
        /// Fills the bar with elementary rhythm cells until the total reaches Tsize. It puts
        /// PreTact before them and LastNote after them, then marks the stress of each note in
        /// column 1. Tsize grows by the PreTact and LastNote lengths.
        /// </summary>
        public int[,] Create_Rhytm(int[] RhytmicGroup, int LastNote, int[] PreTact, int[] Ext_Rhytm)
        {
            ////Установка ритма темы
            LPreTact = PreTact.Length;
            // At most 40 notes are allowed; a long Ext_Rhytm or many short cells past that index
            // throws.
            int[] P = new int[40]; //Временный массив, длиннее "возможного" массива
            int N = 0;
            int total_sum = 0;
            int[] addition = new int[0];

            if (Ext_Rhytm != null) // Если задан внешний ритм
            {
                int ss = 0;
                for (int i = 0; i < Ext_Rhytm.Length; i++)
                {
                    ss += Ext_Rhytm[i];
                }
                // When the external rhythm is longer than the bar, it is taken note by note up to
                // Tsize. If the last note goes past Tsize it is dropped, and random cells fill the
                // remaining gap. Example: Ext 4,4,4 with Tsize 10 keeps 4,4 (total 8).
                if (ss > Tsize)
                {
                    total_sum = 0;
                    while (total_sum < Tsize)
                    {
                        P[N] = Ext_Rhytm[N];
                        total_sum += Ext_Rhytm[N];
                        N += 1;
                    }
                    if (total_sum > Tsize)
                    {
                        total_sum -= Ext_Rhytm[N - 1];
                        N -= 1;
                    }
                }
                else
                {
                    total_sum = 0;
                    while (total_sum < ss)
                    {
                        P[N] = Ext_Rhytm[N];
                        total_sum += Ext_Rhytm[N];
                        N += 1;
                    }
                }

            }

            //Создаём ритм, подбирая элементарные ритмы, чтоб получилось необходимое кол-во
            while (total_sum < Tsize)
            {
                // RhytmicGroup holds cell codes from 1 to 11 for Get_Elementary_Rhym. A code
                // outside that range returns an empty cell, and the loop then never advances.
                int ritmcode = RhytmicGroup[rand.Next(0, RhytmicGroup.Length)];
                addition = Get_Elementary_Rhym(ritmcode);
                for (int i = N; i < addition.Length + N; i++)
                {
                    P[i] = addition[i - N];
                    total_sum += P[i];
                }
                N += addition.Length;
            }

            // Проверка
            if (total_sum != Tsize)
            {
                //Заменяем последний элементарный ритм другими элементарными ритмами

                int flag = (total_sum != Tsize) ? 1 : 0;
                // Overshoot repair: it keeps swapping only the last cell with random cells 1..11
                // until the sum matches exactly. The gap left is 1, 2 or 3, and cells 8 (length
                // 1), 1 and 3 (length 2) and 9 to 11 (length 3) fit it.
                while (flag == 1)
                {
                    for (int j = 0; j < addition.Length; j++)
                    {
                        total_sum -= addition[j];
                    }
                    N -= addition.Length;
                    addition = Get_Elementary_Rhym(rand.Next(1, 12));
                    for (int i = N; i < addition.Length + N; i++)
                    {
                        P[i] = addition[i - N];
                        total_sum += P[i];
                    }
                    N += addition.Length;
                    if (total_sum == Tsize)
                    {
                        flag = 0;
                    }
                }
            }

            //Переход на основной ритм
            Rhytm = new int[N + PreTact.Length + Math.Sign(LastNote), 2]; // Дополнительные клетки нужны: для возможного pretacta и для ноты, доводящей тему до конца с неправильным ритмом из-за округления длительностей
            for (int i = 0; i < PreTact.Length; i++)
            {
                Tsize += PreTact[i];
                Rhytm[i, 0] = PreTact[i];
            }
            for (int i = 0; i < N; i++)
            {
                Rhytm[(i + PreTact.Length), 0] = P[i];
            }
            if (LastNote != 0)
            {
                Rhytm[PreTact.Length + N, 0] = LastNote;
            }

            dist = new int[Rhytm.Length / 2];
            dist[0] = 0;
            for (int i = 1; i < Rhytm.Length / 2; i++)
            {
                dist[i] = dist[i - 1] + Rhytm[i - 1, 0];
            }


            //Demounting Pretacts
            for (int i = 0; i < PreTact.Length; i++)
            {
                Rhytm[i, 1] = 0;
            }
            //Numerate
            if (F_Tsize == 8)
            {
                for (int i = PreTact.Length; i < Rhytm.Length / 2; i++)
                {
                    if ((dist[i] - dist[PreTact.Length]) % 2 == 0)
                    {
                        if (((dist[i] - dist[PreTact.Length]) / 2) == 0)
                        {
                            Rhytm[i, 1] = 3; //Сильная доля такта
                            continue;

                        }
                        else
                        {
                            if (((dist[i] - dist[PreTact.Length]) / 2) == 1)
                            {
                                Rhytm[i, 1] = 1; //Сильная доля середины такта
                                continue;
                            }
                            else
                            {
                                if (((dist[i] - dist[PreTact.Length]) / 2) == 2)
                                {
                                    Rhytm[i, 1] = 2; //Половина доли
                                }
                            }
                        }
                    }
                }
            }
            else if (F_Tsize == 6)
            {
                for (int i = PreTact.Length; i < Rhytm.Length / 2; i++)
                {
                    if ((dist[i] - dist[PreTact.Length]) % 2 == 0)
                    {
                        // Both sides of this condition test the same thing; only offset 0 is
                        // marked 3 here.
                        if ((((dist[i] - dist[PreTact.Length]) / 2) == 0) || (((dist[i] - dist[PreTact.Length]) / 2) == 0))
                        {
                            Rhytm[i, 1] = 3; //Сильная доля такта
                            continue;
                        }
                        else
                        {
                            if (((dist[i] - dist[PreTact.Length]) / 2) == 1)
                            {
                                Rhytm[i, 1] = 2; //Сильная доля середины такта
                                continue;
                            }
                            else
                            {
                                // This is reached only with even offsets whose half is 2 or more,
                                // so (offset)/3 == 1 matches offset 4 only.
                                if (((dist[i] - dist[PreTact.Length]) / 3) == 1)
                                {
                                    Rhytm[i, 1] = 1; //Половина доли
                                }
                            }
                        }
                    }
                }
            }



            //Сглаживание ударов
            for (int i = PreTact.Length + 1; i < Rhytm.Length / 2; i++)
            {
                if (Rhytm[i, 1] == Rhytm[i - 1, 1])
                {
                    Rhytm[i, 1] = 0;
                }
            }

            //Определение размер темы с учётом правила не долгое начало
            Tsize += LastNote;
            return Rhytm;
        }

        /// <summary>
        /// Returns rhythm cell number N, from 1 to 11, as lengths in 1/16 units. For example, N = 5
        /// gives 1,2,1 (total 4). Any other N gives an empty array.
        /// </summary>
        public int[] Get_Elementary_Rhym(int N)
        {
            int[] Rhytm = new int[0];
            switch (N - 1)
            {
                case 0:
                    Rhytm = new int[1];
                    Rhytm[0] = 2;
                    break;
                case 1:
                    Rhytm = new int[1];
                    Rhytm[0] = 4;
                    break;
                case 2:
                    Rhytm = new int[2];
                    Rhytm[0] = 1;
                    Rhytm[1] = 1;
                    break;
                case 3:
                    Rhytm = new int[2];
                    Rhytm[0] = 3;
                    Rhytm[1] = 1;
                    break;
                case 4:
                    Rhytm = new int[3];
                    Rhytm[0] = 1;
                    Rhytm[1] = 2;
                    Rhytm[2] = 1;
                    break;
                case 5:
                    Rhytm = new int[3];
                    Rhytm[0] = 2;
                    Rhytm[1] = 1;
                    Rhytm[2] = 1;
                    break;
                case 6:
                    Rhytm = new int[4];
                    Rhytm[0] = 1;
                    Rhytm[3] = 1;
                    Rhytm[1] = 1;
                    Rhytm[2] = 1;
                    break;
                case 7:
                    Rhytm = new int[1];
                    Rhytm[0] = 1;
                    break;
                case 8:
                    Rhytm = new int[2];
                    Rhytm[0] = 1;
                    Rhytm[1] = 2;
                    break;
                case 9:
                    Rhytm = new int[2];
                    Rhytm[0] = 2;
                    Rhytm[1] = 1;
                    break;
                case 10:
                    Rhytm = new int[3];
                    Rhytm[0] = 1;
                    Rhytm[1] = 1;
                    Rhytm[2] = 1;
                    break;
            }
            return Rhytm;
        }

        /// <summary>
        /// Order matters here: the degrees are chosen first, and then durations and frequencies are
        /// computed from Rhytm. Rhytm must already be set by Rhytm_Set.
        /// </summary>
        public void Freq_Set(int Harm, string BaseType, string PreTactBase, int[] FreqDiapasone, int[] MelodicGroup, int[] Ext_Grades, int[] Ext_Rhytm, string Cadance, string jump, int w_prev, int sequence)
        {
            //Установка длительностей и частот тону и +особенности разработки или повторения
            Grade_Set(Harm, BaseType, PreTactBase, FreqDiapasone, MelodicGroup, Ext_Grades, Ext_Rhytm, Cadance, jump, w_prev, sequence);
            Create_duration();
            Create_Freq();
        }

        /// <summary>
        /// Chooses a degree for each note and retries the whole bar until no degree falls below 1
        /// and Check_Requirements finds no forbidden leap. Each try draws new random values, so the
        /// number of tries is not bounded.
        /// </summary>
        public void Grade_Set(int Harm, string BaseType, string PreTactBase, int[] FreqDiapasone, int[] MelodicGroup, int[] Ext_Grades, int[] Ext_Rhytm, string Cadance, string jump, int w_prev, int e_sequence)
        {
            //Установка ступеней тона Grades для такта T
            //Harlm             - номер гармонической ступени, на которую может прийти такт							Координаты: - в первом диапазоне только ноты 1,3 и5ой ступеней гамм, под номерами 10,30, 50,60, 80,90; -во втором и третьем только кратные 7; в четвёртом 10, 30, 50 60, 80, 90, и 1, 7, 15, 20, 21, 27, 35, 40, 41, 47, 55, 61, 67, 75, 81, 87
            //BaseType          - способ выделения сильних Ьолей
            //PreTactBase       - способ выделения сильных долей в затакте
            //FreqDiapasone     - допустимый диапазон частот
            //MelodicGroup      - массив вариантов мелодических индексов интервалов
            //Ext_Grades        - последовательность внешних ступеней темы(в повторении)
            //Ext_Rhytm         - ритм повторяемой темы
            //Cadance           - имя каданса темы
            //jump              - наличие/отсутствие скачков
            //w_prev            - начальная ступень
            //sequence          - крутизна ступеней в секвенции по сравнению с предыдущей темой

            int size = Rhytm.Length / 2;
            // base1[i] = 1 marks notes that are pulled onto a chord tone. Which notes are marked
            // depends on BaseType, or on PreTactBase for upbeat notes.
            int[] base1 = new int[size];
            //Меняем индексы интервалов с малыми индексами на большие
            Grade = new int[size];
            Intervals = new int[size];
            for (int i = 0; i < size; i++)
            {
                base1[i] = 0;

                if (i < LPreTact)
                {
                    if (PreTactBase == "All")
                    {
                        base1[i] = 1;
                    } //Соответствует всем сильным долям затакта
                    else if (i == LPreTact - 1)
                    {
                        base1[i] = 1;
                    }//Соответствует последней сильной доле затакта
                }
                else if (BaseType == "All")
                {
                    base1[i] = 1; //Соответствует всем сильным долям такта
                }
                else if (BaseType == "First_of_Tact")
                {
                    // 3 is the stress mark Create_Rhytm writes on the first beat of the tact.
                    if (Rhytm[i, 1] == 3)
                    {
                        base1[i] = 1; //Соответствует первой доли такта
                    }
                }
                else if (BaseType == "First_of_Half")
                {
                    if (Rhytm[i, 1] >= 2)
                    {
                        base1[i] = 1; //Соответствует первой доли такта и середине длинных нот
                    }
                }
                else if (BaseType == "First_of_Quarter")
                {
                    if (Rhytm[i, 1] >= 1)
                    {
                        base1[i] = 1; //Соответствует first_of_Tact, случаю побольше, чем first_of_Tact, и случаю еще больше(четвертнной доле)
                    }
                }
            }

            bool variable_jump = false;
            int m;
            int maxstep = 4;
            // The random start degree needs FreqDiapasone[1] - FreqDiapasone[0] > 6, otherwise
            // Random.Next throws.
            int w00 = rand.Next(FreqDiapasone[0] + 3, FreqDiapasone[1] - 3); //начальный
            if (w_prev != -1)
            { // Установка начальной ступени, при "подключении" к предыдущим темам
                w00 = w_prev;
            }
            // The FullIdeal cadence takes the last two notes; any other non-empty cadence name
            // takes the last one.
            int cadance_elements = 0;
            if (Cadance == "FullIdeal")
            {
                cadance_elements = 2;
            }
            else if (Cadance != "")
            {
                cadance_elements = 1;
            }

            int sign_cur = 0;
            int sequence1 = e_sequence;
            int i_pretactnotes_num = 0;
            if (Ext_Grades != null)
            {
                // Counts the leading notes whose lengths match the repeated theme, so their
                // degrees can be copied with the sequence shift. It stops 2 notes before the end
                // of the bar, or at the end of Ext_Rhytm.
                for (; i_pretactnotes_num < Ext_Rhytm.Length && Ext_Rhytm[i_pretactnotes_num] == Rhytm[LPreTact + i_pretactnotes_num, 0] && i_pretactnotes_num < size - LPreTact - 2; i_pretactnotes_num++)
                {
                }
            }
            do
            {

                if (rand.Next(0, 3) == 0)
                {
                    // One time in three, the sequence shift moves one octave (7 degrees) toward
                    // zero.
                    sequence1 = e_sequence - 7 * (Math.Sign(e_sequence));
                }
                else
                {
                    sequence1 = e_sequence;
                }
                variable_jump = false;
                // m is a random direction, +1 or -1, applied to every upbeat interval.
                m = 1 - 2 * rand.Next(0, 2);
                switch (rand.Next(0, 3))
                {
                    case 0: sign_cur = 1; break;
                    case 1: sign_cur = 4; break;
                    default: sign_cur = 5; break;
                }
                for (int i = 0; i < LPreTact; i++)
                { //Заполнение степеней такта Grade для   ПРЕДЫКТОВЫХ нот
                    Intervals[i] = MelodicGroup[rand.Next(0, MelodicGroup.Length)];
                    Intervals[i] *= m;
                    if (i == 0)
                    {
                        Grade[i] = w00 + Intervals[i];
                    }
                    else
                    {
                        Grade[i] = Grade[i - 1] + Intervals[i];
                    }
                    if (base1[i] == 1)
                    {
                        Grade[i] = NearestHarm(Grade[i], sign_cur, FreqDiapasone);
                        if (i == 0)
                        {
                            Intervals[i] = Grade[i] - w00;
                        }
                        else
                        {
                            Intervals[i] = Grade[i] - Grade[i - 1];
                        }
                    }
                    if (Grade[i] < 1)
                    {
                        variable_jump = true;
                    }
                }

                for (int i = LPreTact; i < LPreTact + i_pretactnotes_num; i++)
                { //Заполнение степеней такта Grade для   Оставшихся НОТ НА ОТСТУПНИКА
                    Grade[i] = Ext_Grades[i - LPreTact] + sequence1;
                    if (i == 0)
                    {
                        Intervals[i] = Grade[i] - w00;
                    }
                    else
                    {
                        Intervals[i] = Grade[i] - Grade[i - 1];
                    }
                    if (Grade[i] < 1)
                    {
                        variable_jump = true;
                    }
                }

                //Заполнение степеней такта Grade для       Последующих нот
                int was_jump = 0;
                int count_big_interval_for_jump = 99;
                for (int i = LPreTact + i_pretactnotes_num; i < Grade.Length - cadance_elements; i++)
                {
                    // 99 means "no leap in progress". Once a leap is found, the next maxstep notes
                    // are forced to step back toward where the leap started.
                    if (count_big_interval_for_jump == 99)
                    {
                        if (i > 0)
                        {
                            was_jump = Was_Jump(Intervals, i);
                        }
                        else
                        {
                            was_jump = 0;
                        }
                        if (was_jump != 0)
                        {
                            count_big_interval_for_jump = i - 1;
                        }
                    }
                    Intervals[i] = MelodicGroup[rand.Next(0, MelodicGroup.Length)];
                    if (i != 0)
                    {
                        Intervals[i] *= Interval_Sign(Intervals, i);
                    }
                    else
                    {
                        Intervals[i] *= 1 - 2 * rand.Next(0, 2);
                    }
                    if (count_big_interval_for_jump != 99)
                    {
                        if (i - count_big_interval_for_jump <= maxstep)
                        {
                            Intervals[i] = Interval_AfterJump(i - count_big_interval_for_jump - 1, Math.Sign(was_jump));
                        }
                        else
                        {
                            count_big_interval_for_jump = 99;
                        }
                    }
                    if (i == 0)
                    {
                        Grade[i] = w00 + Intervals[i];
                    }
                    else
                    {
                        Grade[i] = Grade[i - 1] + Intervals[i];
                    }
                    if (base1[i] == 1)
                    {
                        Grade[i] = NearestHarm(Grade[i], Harm, FreqDiapasone);
                        if (i == 0)
                        {
                            Intervals[i] = Grade[i] - w00;
                        }
                        else
                        {
                            Intervals[i] = Grade[i] - Grade[i - 1];
                        }
                    }
                    if (Grade[i] < 1)
                    {
                        variable_jump = true;
                    }
                }
                int[] grades_cadance;
                // When the bar has exactly as many notes as cadence elements, the cadence is
                // placed from the start degree w00 rather than from a previous note.
                if (Grade.Length - cadance_elements - 1 == -1)
                {
                    grades_cadance = CadanceNotes(Cadance, w00, FreqDiapasone, false);
                    for (int i = 0; i < cadance_elements; i++)
                    {
                        Grade[Grade.Length - cadance_elements + i] = grades_cadance[i];
                    }
                }
                else
                {
                    // If the cadence needs 2 notes but there is only one, only the final tonic is
                    // written, at index LPreTact.
                    if (Grade.Length - cadance_elements - 1 == -2)
                    {
                        grades_cadance = CadanceNotes(Cadance, w00, FreqDiapasone, true);
                        Grade[LPreTact] = grades_cadance[0]; //"единственная нота темы - заключительная
                    }
                    else
                    {
                        grades_cadance = CadanceNotes(Cadance, Grade[Grade.Length - cadance_elements - 1], FreqDiapasone, false);
                        for (int i = 0; i < cadance_elements; i++)
                        {
                            Grade[Grade.Length - cadance_elements + i] = grades_cadance[i];
                        }
                    }
                }
                if (!variable_jump)
                {
                    variable_jump = Check_Requirements(Grade, Grade.Length, FreqDiapasone, jump);
                }
            } while (variable_jump);
            //Отладочные действия
            for (int i = 0; i < size; i++)
            {
                Grade[i] = 1;
            }
        }

        /// <summary>
        /// Picks the direction of the next interval from the run of same-direction intervals just
        /// before it. After more than 4 steps, or 12 or more degrees in total, it always turns
        /// back. Otherwise it keeps the direction with a chance that falls by 14 percent for each
        /// degree travelled; for example, a run of 3 degrees gives about 27 percent.
        /// </summary>
        private int Interval_Sign(int[] Intervals, int k)
        {
            //Выбор знака интервала по распределениям
            int steps = 0;
            int interval_summ = 0;
            int result = 0;
            int sign_result = 0;
            int j = k - 1;
            sign_result = Math.Sign(Intervals[(k - 1)]);
            while ((j >= 0) && (Math.Sign(Intervals[(k - 1)]) == Math.Sign(Intervals[j])))
            {
                steps++;
                interval_summ += Math.Abs(Intervals[j]);
                j--;
            }

            if ((steps > 4) || (interval_summ >= 12))
            {
                result = -sign_result;
            }
            else if ((rand.Next(0, 100) - interval_summ * 14) > 30)
            {
                result = sign_result;
            }
            else
            {
                result = -sign_result;
            }

            // When the previous interval is 0 the sign is 0, so a random direction is used
            // instead.
            if (result == 0)
            {
                result = 1 - 2 * rand.Next(0, 2);
            }
            return result;
        }

        /// <summary>
        /// Returns the signed size of the run of same-direction intervals that ends at k-1, but
        /// only if that run counts as a leap: 1 step of 4 or more, 2 steps totalling 5 or more, or
        /// 3 steps totalling 7 or more. Otherwise it returns 0.
        /// </summary>
        private int Was_Jump(int[] Intervals, int k)
        {
            int steps = 0;
            int interval_sum = 0;
            bool jump = false;

            int j = k - 1;
            while (j >= 0 && (Math.Sign(Intervals[(k - 1)]) == Math.Sign(Intervals[j])))
            {
                steps += 1;
                interval_sum += Intervals[j];
                j -= 1;
            }

            if (steps == 1 && Math.Abs(interval_sum) >= 4)
            {
                jump = true;
            }
            else if (steps == 2 && Math.Abs(interval_sum) >= 5)
            {
                jump = true;
            }
            else if (steps == 3 && Math.Abs(interval_sum) >= 7)
            {
                jump = true;
            }
            if (!jump)
            {
                interval_sum = 0;
            }
            return interval_sum;
        }

        /// <summary>
        /// A step after a leap: 0, 1 or 2 degrees. The first two notes after the leap always move
        /// against it; later ones move against it 3 times in 4.
        /// </summary>
        private int Interval_AfterJump(int N, int sign)
        {
            int result = 0;
            int p = rand.Next(0, 5);
            if (p < 2)
            {
                result = 1;
            }
            else if (p == 2)
            {
                result = 0;
            }
            else
            {
                result = 2;
            }
            if (N == 0 || N == 1)
            {
                result *= -sign;
            }
            else if (rand.Next(0, 4) < 3)
            {
                result *= -sign;
            }
            else
            {
                result *= sign;
            }

            return result;
        }

        /// <summary>
        /// Returns the degree in [FreqDiapasone[0], FreqDiapasone[1]) closest to Grade that is the
        /// root, third or fifth of the triad on Harm. Ties keep the lower degree. If nothing in the
        /// range matches, it returns 0, which the caller treats as invalid.
        /// </summary>
        private int NearestHarm(int Grade, int Harm, int[] FreqDiapasone)
        {
            int nearestGrade = 0;
            int mindist = 99;
            for (int i = FreqDiapasone[0]; i < FreqDiapasone[1]; i++)
            {
                if (((i - 1) % 7 + 1 == Harm || (i - 1 - 2) % 7 + 1 == Harm || (i - 1 - 4) % 7 + 1 == Harm))
                {
                    if (Math.Abs(Grade - i) < mindist)
                    {
                        nearestGrade = i;
                        mindist = Math.Abs(Grade - i);
                    }
                }
            }
            return nearestGrade;
        }

        /// <summary>
        /// FullIdeal returns a dominant-type note (chord on 4 or 5), then the nearest tonic.
        /// FullNonIdeal returns the tonic and -1, and Half returns a chord note on 4 or 5 and -1.
        /// When OnlyLast is set, only the tonic is returned. An unknown name returns 0,0.
        /// </summary>
        private int[] CadanceNotes(string CadanceType, int prevprev, int[] FreqDiapasone, bool OnlyLast)
        {
            int[] cadGrades = new int[2];
            if (CadanceType == "FullIdeal")
            {
                ////Zero cad
                ////Установка ступеней нот каданса
                if (!OnlyLast)
                {
                    cadGrades[0] = NearestHarm(prevprev, rand.Next(4, 6), FreqDiapasone);
                    cadGrades[1] = NearestHarm(cadGrades[0], 1, FreqDiapasone);
                }
                else
                {
                    cadGrades[0] = NearestHarm(prevprev, 1, FreqDiapasone);
                }
            }
            else if (CadanceType == "FullNonIdeal")
            {
                //First cad
                cadGrades[0] = NearestHarm(prevprev, 1, FreqDiapasone);
                cadGrades[1] = -1;
            }
            else if (CadanceType == "Half")
            {
                //Second cad
                cadGrades[1] = -1;
                cadGrades[0] = NearestHarm(prevprev, rand.Next(4, 6), FreqDiapasone);
            }
            return cadGrades;
        }

        /// <summary>
        /// Returns true (meaning "reject") when two notes are 6 degrees apart, or two neighbouring
        /// notes are 6 semitones apart, and the following note is not degree 1, 3 or 5. A 6 at the
        /// last note always rejects. field.Gamma is indexed with Grade - 1, so grades must be 1 or
        /// more.
        /// </summary>
        private bool Check_Requirements(int[] Grade, int length, int[] FreqDiapasone, string jumptype)
        {
            //Проверка данную тему на наличие запрещённых случаев

            bool possible_jump = false;
            for (int i = 0; i < length; i++)
            {
                if (i > 2 && possible_jump == false)
                { //Проверить на возможность взятия нот через 6 в диатонической структуре
                    if (Math.Abs(Grade[i] - Grade[i - 2]) == 6)
                    {
                        if (i == length - 1)
                        {
                            possible_jump = true;
                        }
                        else
                        {
                            if (((Grade[i + 1] - 1) % 7 + 1 != 1) && ((Grade[i + 1] - 1) % 7 + 1 != 3) && ((Grade[i + 1] - 1) % 7 + 1 != 5))
                            {
                                possible_jump = true;
                            }
                        }
                    }
                }

                if (i > 1 && possible_jump == false)
                { //Проверить на возможность взятия нот через 6 в натуральной структуре
                    if (Math.Abs(field.Gamma[Grade[i] - 1] - field.Gamma[Grade[i - 1] - 1]) == 6)
                    {
                        if (i == length - 1)
                        {
                            possible_jump = true;
                        }
                        else
                        {
                            if (((Grade[i + 1] - 1) % 7 + 1 != 1) && ((Grade[i + 1] - 1) % 7 + 1 != 3) && ((Grade[i + 1] - 1) % 7 + 1 != 5))
                            {
                                possible_jump = true;
                            }
                        }
                    }
                }
            }

            return possible_jump;
        }

        /// <summary>
        /// On odd Kt, the closing note is taken from the period's Last_Notes. The chord mesh is
        /// built only after this bar's chords are stored.
        /// </summary>
        public void Create_Harmonization(int Kt, string Cadance)
        {
            int Lastcode = 0;
            if (Kt % 2 == 1)
            {
                Lastcode = field.AuxPeriod[this.Nperiod].Last_Notes[Kt / 2];
            }
            Harm_Grades(Cadance, Lastcode);
            field.AuxPeriod[Nperiod].Mesh_GradeCreate(Kt);
        }

        private void Harm_Grades(string Cadance, int Last)
        {
            //Установка номеров ступеней гармонии кодами W

            /* Cad_start - момент начал каданса у аккордов, Cad_end - его конец,
              * grade - это нижняя нота нижнего аккорда(в случае, если каданса не произошло
              * или если предыдущей темы не было, 1), Rhythm_chord - это хранилище ритма аккордов
              * dist_chord - это хранилище начал аккордов*/

            int Cad_start = Find_Cadance_start(Cadance);
            int Cad_end = Find_Cadance_end();
            if (Cad_start != 99)
            {
                Find_Cadance_grade();
            }

            // field.ChordDist must be ascending inside an 8-unit bar; the last chord lasts until
            // unit 8.
            int number_of_chords = field.chord_per_tact;
            Rhytm_chord = new int[number_of_chords];
            dist_chord = new int[number_of_chords];
            for (int i = 0; i < number_of_chords; i++)
            {
                dist_chord[i] = field.AuxPeriod[Nperiod].ChordDist[i];
            }
            for (int i = 0; i < number_of_chords; i++)
            {
                if (i < number_of_chords - 1)
                {
                    Rhytm_chord[i] = dist_chord[i + 1] - dist_chord[i];						//Установка ритма аккордов
                }
                else
                {
                    Rhytm_chord[i] = 8 - dist_chord[i];
                }
            }


            field.AuxPeriod[Nperiod].Grade_chord[Ntact] = new int[number_of_chords][];
            field.AuxPeriod[Nperiod].Codes_chord[Ntact] = new int[number_of_chords][];

            // q_chord is the time since the last change of chord root; it is reset when Next_Chord
            // reports a new root.
            q_chord = 0; //Current position, грани будущих аккордов
            int prev_G = -1;
            int prev_pi = -1;

            for (int kc = 0; kc < number_of_chords; kc++)
            {					//Установка аккордов
                int Grade_Cur = Find_Grade_for_dist(dist_chord[kc]); //в предположении, что они на ритм аккордового до в первой доле
                // A repeated tact can carry the melody out of the degrees 1 to 42 that TableHarm
                // holds; the chord is then built on the same note an octave nearer.
                while (Grade_Cur > 42)
                {
                    Grade_Cur -= 7;
                }
                while (Grade_Cur < 1)
                {
                    Grade_Cur += 7;
                }
                // Inside the cadence window the chord is forced to position 0.
                if ((q_chord >= Cad_start) && (q_chord < Cad_end))
                {
                    prev_pi = 0;
                }
                else
                {
                    prev_pi = -1;
                }
                if (Next_Chord(Get_Prev_Chord(1, kc), Get_Prev_Code(1, kc), Grade_Cur, dist_chord[kc], kc, q_chord, prev_G, prev_pi))
                {
                    q_chord = Rhytm_chord[kc];
                }
                else
                {
                    q_chord = q_chord + Rhytm_chord[kc];
                }
            }
        }

        /// <summary>
        /// Returns the dist where the cadence chords start, counting back from the end of the bar
        /// before any upbeat that belongs to the next bar. 99 means no cadence. The last bar (Ntact
        /// 7) uses the previous melody's PreTact, wrapping around through Nmelodies.
        /// </summary>
        private int Find_Cadance_start(string Cadance)
        {
            int sizegrade = Grade.Length;
            int numbergrade_cadtact = 0;
            int lpretact = 0;
            if (Ntact < 7)
            {
                if (field.AuxPeriod[Nperiod].HasPreTact[Ntact + 1])
                {
                    lpretact = field.AuxPeriod[Nperiod].PreTact.Length;
                }
            }
            else
            {
                lpretact = field.AuxPeriod[(Nperiod - 1 + field.Nmelodies) % field.Nmelodies].PreTact.Length;
            }
            if (Cadance == "FullIdeal")
            {
                numbergrade_cadtact = Math.Min(3, (sizegrade - lpretact));
            } //на 3 аккорда было старт было раньше страт на один аккорд
            else if (Cadance == "FullNonIdeal")
            {
                numbergrade_cadtact = Math.Min(2, (sizegrade - lpretact));
            }
            else if (Cadance == "Half")
            {
                numbergrade_cadtact = 1;
            }

            if (numbergrade_cadtact != 0)
            {
                return dist[(sizegrade - numbergrade_cadtact - lpretact)];
            }
            return 99;
        }

        /// <summary>
        /// Returns the dist where the next bar's upbeat begins, or 100 when there is none. 100 lies
        /// past any position inside the bar.
        /// </summary>
        private int Find_Cadance_end()
        {
            int size_gr = Grade.Length;
            int size_gr_er = size_gr;
            if (Ntact < 7)
            {
                if (field.AuxPeriod[Nperiod].HasPreTact[Ntact + 1])
                {
                    size_gr_er = size_gr_er - field.AuxPeriod[Nperiod].PreTact.Length;
                }
            }
            else
            {
                size_gr_er = size_gr_er - field.AuxPeriod[(Nperiod - 1 + field.Nmelodies) % field.Nmelodies].PreTact.Length;
            }

            if (size_gr_er != size_gr)
            {
                return dist[size_gr_er];
            }
            return 100;
        }

        private int Find_Cadance_grade()
        {
            int sizegrade_lpretact = 0;
            if (Ntact < 7)
            {
                if (field.AuxPeriod[Nperiod].HasPreTact[Ntact + 1])
                {
                    sizegrade_lpretact = field.AuxPeriod[Nperiod].PreTact.Length;
                }
            }
            else
            {
                sizegrade_lpretact = field.AuxPeriod[(Nperiod - 1 + field.Nmelodies) % field.Nmelodies].PreTact.Length;
            }
            return Grade[(Grade.Length - 1 - sizegrade_lpretact)]; //При встуакющем затакте обрабатывал последнюю ноту "0"
        }

        /// <summary>
        /// Tries every code combination: 7 roots * 3 positions * 2 * 2 * 2 = 168. Each chord is
        /// scored with Count_Violation, and one chord is picked at random among those within 1
        /// point of the best score. It returns true when the root differs from the previous chord's
        /// root, and the caller then resets q_chord.
        /// </summary>
        private bool Next_Chord(int[] Prev_Chord, int[] prev_Code, int Grade, int q, int N, int delta, int direct_G, int direct_pi)
        {
            //В ходе работы ведёт подсчет ошибок в трифонийских последовательностях как для
            //представлений контроля параллелизма, так и для учёта правил минимума шумов в аккорде
            int[][] Codes = new int[168][];
            int[] summ_per_chord = new int[Codes.Length];
            int ncodes = 0;
            int summ_minimum = 98; //Задоверху возможного
            int[][] code = new int[Codes.Length][];
            for (int g = 1; g < 8; g++)
            {
                for (int pi = 0; pi < 3; pi++)
                {
                    for (int d = 0; d < 2; d++) //перенос интервала за октаву НАЧАЛО
                    {
                        for (int np = 1; np < 3; ++np)
                        {
                            for (int delta_b = 0; delta_b < 2; ++delta_b)
                            {
                                code[ncodes] = new int[5];

                                if (direct_G == -1)
                                {
                                    code[ncodes][0] = g;
                                }
                                else
                                {
                                    code[ncodes][0] = direct_G;
                                }

                                if (direct_pi == -1)
                                {
                                    code[ncodes][1] = pi;
                                }
                                else
                                {
                                    code[ncodes][1] = direct_pi;
                                }

                                code[ncodes][2] = d;
                                code[ncodes][3] = np;
                                if (Grade < 14)
                                {
                                    code[ncodes][3] = 1;
                                }
                                code[ncodes][4] = delta_b + field.lowest_bass_octave;
                                // Within field.chord_g_freq units of the last root change, the
                                // previous root is kept, so roots do not change too fast.
                                // prev_Code must not be null here.
                                if ((delta != 0) && (delta < field.chord_g_freq))
                                {
                                    code[ncodes][0] = prev_Code[0];
                                }
                                Codes[ncodes] = Chord_from_Code(code[ncodes], 3, Grade);
                                summ_per_chord[ncodes] = Count_Violation(Codes[ncodes], code[ncodes], Prev_Chord, prev_Code, q, N);
                                if (summ_per_chord[ncodes] < summ_minimum)
                                {
                                    summ_minimum = summ_per_chord[ncodes];
                                }

                                ncodes += 1;
                            }
                        }
                    }
                }
            }

            //Стохастический отбор триффонийских последовательностей подправить под отбор последовательности аккордов
            int[][] acceptableCodes = new int[ncodes][];
            int[][] acceptableChords = new int[ncodes][];
            int numdone = 0;
            for (int i = 0; i < ncodes; i++)
            {
                if ((summ_per_chord[i] - summ_minimum) <= 1)
                {
                    acceptableCodes[numdone] = code[i];
                    acceptableChords[numdone] = Codes[i];
                    numdone++;
                }
            }
            // numdone is at least 1 here, because the best-scoring candidate is always within 1
            // point of the minimum.
            int p = rand.Next(0, numdone);
            field.AuxPeriod[Nperiod].Grade_chord[Ntact][N] = acceptableChords[p];
            field.AuxPeriod[Nperiod].Codes_chord[Ntact][N] = acceptableCodes[p];
            if (summ_minimum >= 98)
            {
                numdone = 0;
            }
            if (field.AuxPeriod[Nperiod].Codes_chord[Ntact][N] != null)
            {
                if (N == 0)
                {
                    return true;
                }
                return !(field.AuxPeriod[Nperiod].Codes_chord[Ntact][N][0] == prev_Code[0]);
            }
            else
            {
                return Next_Chord(Prev_Chord, prev_Code, Grade, q, N, 0, direct_G, -1);
            }

        }

        /// <summary>
        /// Builds a chord of iG + 1 voices. W1[0] is the melody degree W0, and W1[iG] is the bass,
        /// taken from TableHarm with an offset of pi positions. Middle voices go down from W0's
        /// place in the table by steps of np. If W0 is not a chord tone for root G, it returns all
        /// -1, which Count_Violation scores 99.
        /// </summary>
        private int[] Chord_from_Code(int[] code, int iG, int W0)
        {
            int[] W = new int[] { -1, -1, -1, -1 };
            int[] W1 = new int[iG + 1]; //iG количество голосов в аккорде
            W1[0] = W0;

            int G = code[0];
            int pi = code[1];
            int d = code[2];
            int np = code[3];
            int delta_bass_oct = code[4];

            int index = Find_W0_in_Table(G, W0);
            if (index == -1)
            {
                Find_W0_in_Table(G, W0);
                return W;
            }

            int Gindex = Find_W0_in_Table(G, delta_bass_oct * 7 + G);
            int TabHarm = TableHarm[G][Gindex + pi];
            W1[iG] = TabHarm;
            if (iG == 3)
            {
                //mode 1
                if ((pi == 0) || (pi == 2) || ((pi == 1) && (G == 2) && (d == 1)))
                {
                    for (int i = 1; i < W1.Length - 1; i++)
                    {
                        if (index - np * i >= 0)
                        {
                            W1[i] = TableHarm[G][index - np * i];
                        }
                        else
                        {
                            W1[i] = W[0];
                        }
                    }
                }
                //mode 2
                else if (pi == 1)
                {
                    int flag = -1;
                    if (pi == 1)
                    {
                        if (G != 2)
                        {
                            flag = 3;
                        }
                        else if (G == 2 && d == 0)
                        {
                            flag = 3;
                        }
                    }
                    // flag is always 3 here, so repeated pitch classes are compared with the bass
                    // voice.
                    flag = 3;
                    int plus = 0;
                    for (int i = 1; i < W1.Length - 1; i++)
                    {
                        // When stepping down would go before the start of the table, it restarts 3
                        // entries higher.
                        if (index - np * i + plus < 0)
                        {
                            plus = 3;
                            i = 0;
                            continue;
                        }
                        W1[i] = TableHarm[G][index - np * i + plus];
                        if (W1[i] % 7 == W1[flag] % 7)
                        {
                            // At the start of the table there is no entry below, so the one
                            // above is taken.
                            W1[i] = TableHarm[G][Math.Abs(index - np * i - 1 + 2 * d + plus)];
                        }
                    }
                }
            }
            return W1;
        }

        /// <summary>
        /// Adds up penalties for a candidate chord: melody/alto/tenor set too high on average,
        /// parallel perfect intervals, motion of all voices in one direction, voice crossing,
        /// forbidden leaps, large bass leaps, and chords on a strong beat (q == 0) that do not fit.
        /// Lower is better, and 99 marks a chord that cannot be built.
        /// </summary>
        private int Count_Violation(int[] W, int[] code, int[] Wprev, int[] code_prev, int q, int N)
        {
            ////Подсчёт суммарной ошибки для каждой трифонийской последовательности
            double par = 1;
            // q == 0 is a chord change on a strong position; par > 1 turns on the rules that apply
            // only there.
            if (q == 0)
            {
                par = 4;
            }

            int smooth = field.harm_smooth;
            //W[0]=W0
            int factor = 0;
            double av = 0;
            for (int i = 1; i <= 3; ++i)
            {
                av += W[i] / 3d;
            }
            // For example, if the three upper voices average 21, the penalty is 3 * 2 = 6.
            if (av > 19)
            {
                factor += (int)(3 * (av - 19));
            }

            //treansact limits
            if (W[0] == -1 || W[1] == -1 || W[2] == -1 || W[3] == -1)
            {
                return 99;
            }


            if (Wprev != null)
            {
                if (code_prev[0] == 5 || code_prev[0] == 7)
                {
                    if (code[0] == 0 || code[0] == 2 || code[0] == 4)
                    {
                        factor += 3;
                    }
                }

                //движения одними голосами
                var signBass = Math.Sign(W[0] - Wprev[0]);
                if (Math.Sign(W[1] - Wprev[1]) == signBass && Math.Sign(W[2] - Wprev[2]) == signBass && Math.Sign(W[3] - Wprev[3]) == signBass)
                {
                    factor += 1;
                }

                //обычные запреты параллельных квинт, квадротов, октав, только на одинаковых частотах
                int[] deltaOfType = new int[] { 0, 1, 4 }; //унисон октава квинта
                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        for (int k = 0; k < 3; ++k) //0: unison, prime; 1: fiph, quinta; 2: octave
                        {
                            // A pair of voices is penalized when both the old and new chords have
                            // the same degree interval and the same semitone distance, and both
                            // voices move.
                            if (i != j && Math.Abs((W[i] - W[j]) % 7) == deltaOfType[k]
                                && Math.Abs((Wprev[i] - Wprev[j]) % 7) == deltaOfType[k]
                                && Math.Abs(field.Gamma[W[i]] - field.Gamma[W[j]])
                                    == Math.Abs(field.Gamma[Wprev[i]] - field.Gamma[Wprev[j]])
                                && W[i] != Wprev[i] && W[j] != Wprev[j])
                            {
                                factor += 1;
                            }
                        }
                    }
                }

                //Запреты прямого унисона
                if (Math.Abs(W[0] - Wprev[0]) >= 3 && Math.Sign(W[0] - Wprev[0]) == Math.Sign(W[3] - Wprev[3]))
                {
                    if ((W[0] - W[3]) % 7 == 0 || (W[0] - W[3]) % 7 == 4)
                    {
                        factor += 1;
                    }
                }

                //непересечение голосов
                for (int i = 0; i < 3; ++i)
                {
                    if (W[i] < Wprev[i + 1] || W[i + 1] > Wprev[i])
                    {
                        factor += 1;
                    }
                }

                //Запреты например: секста-терция-терция
                for (int i = 1; i < 4; ++i)
                {
                    if (Math.Abs(W[i] - Wprev[i]) == 2 || Math.Abs(W[i] - Wprev[i]) == 6 || Math.Abs(W[i] - Wprev[i]) == 8)
                    {
                        factor += 1;
                    }
                }


                //Непройдя укрения октавного удвоения (октавное  !!!!!!!!!!!!!!!!)
                if (W[3] == Wprev[3] && par > 1)
                {
                    factor += 2;
                }

                //Правила, чтобы (не долго) - заочно
                if ((Ntact * Rhytm_chord.Length + N > 1) && (Get_Prev_Chord(2, N) != null) && (Math.Sign(W[3] - Wprev[3]) == Math.Sign(Wprev[3] - Get_Prev_Chord(2, N)[3])))
                {
                    if (Math.Abs(W[3] - Wprev[3]) == 3 && (Math.Abs(Wprev[3] - Get_Prev_Chord(2, N)[3]) == 3))
                    {
                        factor += 1;
                    }
                    if (Math.Abs(W[3] - Wprev[3]) == 4 && (Math.Abs(Wprev[3] - Get_Prev_Chord(2, N)[3]) == 4))
                    {
                        factor += 1;
                    }
                }


                //Если в мелодии повторяется предшествующая нота, должны быть движения одними голосами
                if (code[0] == code_prev[0])
                {
                    bool na = true;
                    for (int i = 0; i < 4; i++)
                    {
                        if (W[i] == Get_Prev_Chord(1, N)[i])
                        {
                            na = false;
                        }
                    }
                    if (na)
                    {
                        factor += 1;
                    }
                }

                //Большие сигналы
                for (int i = 1; i < 3; ++i)
                {
                    // A leap of 4 * smooth or more costs 16, a smaller one above 2 * smooth costs 2.
                    if (Math.Abs(W[i] - Wprev[i]) >= 4 * smooth)
                    {
                        factor += 16;
                    }
                    else if (Math.Abs(W[i] - Wprev[i]) > 2 * smooth)
                    {
                        factor += 2;
                    }
                }

                //Контроль басового скачка
                for (int i = 0; i < field.bass_row; i++)
                {
                    if (i == 0 || Get_Prev_Chord(i, N) != null)
                    {
                        int g;
                        if (i != 0)
                        {
                            g = Get_Prev_Chord(i, N)[3];
                        }
                        else
                        {
                            g = W[3];
                        }
                        for (int j = 0; j < field.bass_row; j++)
                        {
                            if (j == 0 || Get_Prev_Chord(j, N) != null)
                            {
                                int ga;
                                if (j != 0)
                                {
                                    ga = Get_Prev_Chord(j, N)[3];
                                }
                                else
                                {
                                    ga = W[3];
                                }
                                if (Math.Abs(g - ga) > field.bass_diapasone)
                                {
                                    factor += 5;
                                }
                            }
                        }
                    }
                }
            }//if (Wprev != null)

            //Запрет терции между соседними голосами в мажоре (!!!!!!!!!!!!!!!!!!!!!!!!!!!
            if (par > 1 && W[1] - W[2] == 7 && code[1] == 1)
            {
                factor += 2;
            }


            //Если выше голоса расположены ниже, то это страшная ошибка
            for (int i = 0; i < 3; i++)
            {
                if (W[i] <= W[i + 1])
                {
                    factor += 5;
                }
                if (Math.Abs(W[i] - W[i + 1]) == 1 || (Math.Abs(W[i] - W[i + 1]) == 2 && q == 0))
                {
                    factor += 10;
                }
            }


            //Аккординость на сильную без сегмента не устраивает, поэтому большая ошибка
            if (q == 0)
            {
                int Gr_s = (W[0] - 1) % 7 + 1;
                int Gr_b = (W[3] - 1) % 7 + 1;
                int[] Gr_i = new int[3];

                //I аккорд может стоять на сильной одной из своих опор
                if (Gr_s == 1)
                {
                    Gr_i[0] = 1;
                    Gr_i[1] = 3;
                    Gr_i[2] = 6;
                }
                else if (Gr_s == 4)
                {
                    Gr_i[0] = 2;
                    Gr_i[1] = 2;
                    Gr_i[2] = 4;
                }
                else if (Gr_s == 5)
                {
                    Gr_i[0] = 5;
                    Gr_i[1] = 5;
                    Gr_i[2] = 7;
                }
                if (Gr_b != Gr_i[0] && Gr_b != Gr_i[1] && Gr_b != Gr_i[2])
                {
                    factor += 15;
                }
            }


            return factor;
        }

        /// <summary>
        /// Linear search for W0 in row G; returns -1 when W0 is not there. index % 23 keeps the
        /// read inside the row before the bound check.
        /// </summary>
        private int Find_W0_in_Table(int G, int W0)
        {
            int index = 0;
            while (W0 != TableHarm[G][index % 23] && index < 23)
            {
                index += 1;
            }
            if (index == 23)
            {
                index = -1;
            }
            return index;
        }

        /// <summary>
        /// Returns the degree of the note nearest to the chord position. Position 0 always uses the
        /// first note. Ties keep the earlier note.
        /// </summary>
        private int Find_Grade_for_dist(int Dist)
        {
            int g = -1;
            if (Dist == 0)
            {
                g = 0; //Либо в первой доле, либо нет предыдущего аккорда (ноль)...После какой то доли втором тоне
            }
            else
            {
                int d = 99;
                for (int i = 0; i < Grade.Length; i++)
                {
                    if (Math.Abs(dist[i] - Dist) < d)
                    {
                        d = Math.Abs(dist[i] - Dist);
                        g = i;
                    }
                }
            }
            return Grade[g];
        }

        /// <summary>
        /// Walks back delta chords from chord curr, crossing into earlier bars of the same period
        /// when needed. It returns null before bar 0 or when an earlier bar has no chords yet.
        /// </summary>
        private int[] Get_Prev_Chord(int delta, int curr)
        {
            //Координата массива - величина удаления у предшествующей ноте гармонии на delta;
            //Предусмотрена возможность взятия последней гармонии предыдущего такта

            if (delta <= curr)
            { //Аккорд и его сдвиг находятся внутри такта
                return field.AuxPeriod[Nperiod].Grade_chord[Ntact][curr - delta];
            }
            else
            {
                int Curr_t = Ntact;
                int Curr_k = curr;
                while (delta > 0)
                { //Стоим в одном такте, а сдвигом заходим в другой
                    Curr_k--;
                    delta--;
                    if (Curr_k < 0)
                    {
                        Curr_t--;
                        if (Curr_t < 0)
                        {
                            return null;
                        }
                        if (field.AuxPeriod[Nperiod].Grade_chord[Curr_t] == null)
                        {
                            return null;
                        }
                        Curr_k = field.AuxPeriod[Nperiod].Grade_chord[Curr_t].Length - 1;
                    }
                }
                return field.AuxPeriod[Nperiod].Grade_chord[Curr_t][Curr_k];
            }
        }

        private int[] Get_Prev_Code(int delta, int curr)
        {
            /*Координата массива - величина удаления у предшествующему кодом;
			 *Предусмотрена возможность взятия последнего кода предыдущего такта*/

            if (delta <= curr)
            { //Аккорд и его сдвиг находятся внутри такта
                return field.AuxPeriod[Nperiod].Codes_chord[Ntact][curr - delta];
            }
            int Curr_t = Ntact;
            int Curr_k = curr;
            while (curr - delta < 0)
            { //Стоим в одном такте, а сдвигом заходим в другой
                Curr_k--;
                delta--;
                if (Curr_k < 0)
                {
                    Curr_t--;
                    if (Curr_t < 0)
                    {
                        return null;
                    }
                    if (field.AuxPeriod[Nperiod].Codes_chord[Curr_t] == null)
                    {
                        return null;
                    }
                    Curr_k = field.AuxPeriod[Nperiod].Codes_chord[Curr_t].Length - 1;
                }
            }
            return field.AuxPeriod[Nperiod].Codes_chord[Curr_t][Curr_k];
        }
    }
}
