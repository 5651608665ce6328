/*
 * Builds a playback profile for one instrument from its name. The constructor looks the name up in
 * three fixed tables to get a volume multiplier, an attack value and a release value, then reads
 * the octave range from the digits at the end of the name. A name that matches no table entry gets
 * that table's default. Only "Drums" skips the octave parsing, which leaves oct_diapasone null.
 */
using System;

namespace AutoMusic
{
	public class GInstrument
	{
		public string Instr_name;
		/// <summary>
		/// Two entries: [0] is the lower octave digit from the name and [1] is the upper digit
		/// minus one. It stays null for "Drums".
		/// </summary>
		public int[] oct_diapasone;
		public int attack;
		public int release;
		public float volume;
		public GInstrument(string _Instr_name, int Kloop)
		{
			Instr_name = _Instr_name;
			volume = volume_mult_for_instr (Instr_name,Kloop);
			attack = Attack_for_instr (Instr_name,Kloop);
			release = Release_for_instr (Instr_name,Kloop);
			// Drums names carry no "d-d" suffix, so parsing them would fail.
			if (Instr_name!="Drums")
				oct_diapasone = Instrument_Limits(Instr_name);
		}
		float volume_mult_for_instr(string instr, int Kloop)
		{
			double res = 1.0;
			double a = 0.99;
			if (instr == "Bass_Electric_1-4")
				res = 0.85; 
			else if (instr == "BassSlap_1-3")
				res = 0.65; 
			else if (instr == "Marimba_2-7")
				res = 0.8; 
			else if (instr == "Contrabass_1-4")
				res = 0.35; 
			else if (instr == "Marimba_Roll_2-7")
				res = 0.8; 
			else if (instr == "Sax_vib_3-6")
				res = 0.18; 
			else if (instr == "Trumpet_vib_3-5")
				res = 0.35; 
			else if (instr == "CleanGuitar_1-5")
				res = 0.3; 
			else if (instr == "Flute_3-6")
				res = 0.38;
			else if (instr == "Organ_2-6")
				res = 0.18;
			else if (instr == "Organ_church_1-5")
				res = 0.33;
			else if (instr == "Cello_3-5")
				res = 0.15;
			else if (instr == "Piano_1-8")
				res = 0.48;
			else if (instr == "Violin_vib_3-5")
				res = 0.12;
			else if (instr == "Dist3Guitar_1-5")
				res = 0.4;
			else if (instr == "Drums")
				res = 0.77;
			else
			{
				res = 0.2;
				// Only an unlisted name uses Kloop: it gets 0.67 when Kloop is 0, otherwise 0.2.
				if (Kloop == 0)
					res = 0.67;
			}
			// Every result is divided by 0.99, so Piano's 0.48 becomes about 0.4848.
			res/=a;
			return (float)res;
		}
		int[] Instrument_Limits(string name)
		{
			int[] roctaves_for_rt = new int[2];
			// The name must end in digit, dash, digit; "Piano_1-8" gives [1,7]. A non-digit at
			// either position makes Convert.ToInt32 throw a FormatException.
			roctaves_for_rt [1] = Convert.ToInt32 (name[name.Length-1].ToString())-1;
			roctaves_for_rt [0] = Convert.ToInt32 (name[name.Length-3].ToString());
			return roctaves_for_rt;
		}
		int Attack_for_instr(string instr, int Kloop)
		{
			int res = 1;
			if (instr == "Bass_Electric_1-4")
				res = 5; 
			else if (instr == "BassSlap_1-3")
				res  = 12; 
			else if (instr == "Marimba_2-7")
				res  = 10; 
			else if (instr == "Marimba_Roll_2-7")
				res  = 30; 
			else if (instr == "Sax_vib_3-6")
				res  = 60; 
			else if (instr == "Trumpet_vib_3-5")
				res  = 50; 
			else if (instr == "Contrabass_1-4")
				res  = 10; 
			else if (instr == "CleanGuitar_1-5")
				res = 5;
			else if (instr == "Flute_3-6")
				res = 120; 
			else if (instr == "Organ_2-6")
				res = 300; 
			else if (instr == "Organ_church_1-5")
				res = 20; 
			else if (instr == "Cello_3-5")
				res = 200; 
			else if (instr == "Piano_1-8")
				res = 9; 
			else if (instr == "Violin_vib_3-5")
				res = 50; 
			else if (instr == "PowerCh_2-3")
				res = 50; 
			else if (instr == "Drums")
				res = 10; 
			else
				res = 120;
			return res;
		}
		int Release_for_instr(string instr, int Kloop)
		{
			int res = 200;
			if (instr == "Bass_Electric_1-4")
				res = 200;
			else if (instr == "BassSlap_1-3")
				res  = 200;
			else if (instr == "Marimba_2-7")
				res  = 200;
			else if (instr == "Marimba_Roll_2-7")
				res  = 200;
			else if (instr == "Sax_vib_3-6")
				res  = 90;
			else if (instr == "Trumpet_vib_3-5")
				res  = 100;
			else if (instr == "CleanGuitar_1-5")
				res  = 300;
			else if (instr == "Contrabass_1-4")
				res  = 200;
			else if (instr == "Flute_3-6")
				res  = 400;
			else if (instr == "Organ_2-6")
				res  = 600;
			else if (instr == "Organ_church_1-5")
				res  = 500;
			else if (instr == "Cello_3-5")
				res  = 500;
			else if (instr == "Piano_1-8")
				res  = 400;
			else if (instr == "Violin_vib_3-5")
				res  = 290;
			else if (instr == "Dist3Guitar_1-5")
				res  = 200;
			else if (instr == "Drums")
				res  = 400;
			else
				res  = 200;
			return res;
		}
	}
}
