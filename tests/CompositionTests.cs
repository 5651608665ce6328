using System.Linq;
using AutoMusic;
using Xunit;

namespace AutoMusic.Tests
{
	public class CompositionTests
	{
		/// <summary>Composes as MainActivity.LoadGame does.</summary>
		[Fact]
		public void Every_composition_lays_out_both_melodies_and_their_chords()
		{
			for (int run = 0; run < 300; run++)
			{
				Field field = new Field(new MainActivity());
				Player player = new Player(field);
				field.player = player;
				field.Load_Music(0);
				player.Calculate_Notes();
				player.Initialize_Single_Notes();

				int[] melody = field.AuxPeriod.SelectMany(p => p.Tacts).SelectMany(t => t.Grade).ToArray();
				Assert.Equal(16, field.AuxPeriod.Sum(p => p.Tacts.Length));
				Assert.Equal(melody, player.Gradeseq.Take(player.maxNote + 1));
				// Every chord of the 16 tacts was built: a chord that could not be has degrees of -1.
				Assert.All(player.ChordSeq, voice => Assert.All(voice, grade => Assert.True(grade > 0)));
			}
		}
	}
}
