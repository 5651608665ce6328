/*
 * Returns 8-step pad patterns for two levels: step 0 alone, or steps 0 and 4. Count_party must run
 * before Get_party. Intensity 0 returns the shared zeros array.
 */
using System;
using Android.Content;
using Android.Content.Res;

namespace AutoMusic
{
	public class Pad
	{
		public bool [] zeros = new bool[8];

		private bool[][] BaseRhytms;

		private Random rand = new Random();

		private int maxIntens = 2;

		public Pad()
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
				return zeros;
			}
			// Higher levels are clamped, so intensity 4 reads the level-2 pattern.
			Intensity = Math.Min(Intensity, maxIntens);
			return YaMath.CopyBoolArray(BaseRhytms[Intensity-1],0,0);
		}

		private bool[] Count_Base_Rhytm(int Nnotes)
		{
			bool[] inp = new bool[8];
			if (Nnotes == 1)
			{
				inp[0] = true;
			}
			else if (Nnotes == 2)
			{
				inp[0] = true;
				inp[4] = true;
			}
			return inp;
		}
	}
}
