using System;
using System.Linq;
using AutoMusic;
using Xunit;

namespace AutoMusic.Tests
{
	public class CompositionTests
	{
		/// <summary>Composes as MainActivity.LoadGame does.</summary>
		static Field Compose()
		{
			Field field = new Field(new MainActivity());
			Player player = new Player(field);
			field.player = player;
			field.Load_Music(0);
			player.Calculate_Notes();
			player.Initialize_Single_Notes();
			return field;
		}

		[Fact]
		public void Every_composition_lays_out_both_melodies_and_their_chords()
		{
			for (int run = 0; run < 300; run++)
			{
				Field field = Compose();
				Player player = field.player;

				int[] melody = field.AuxPeriod.SelectMany(p => p.Tacts).SelectMany(t => t.Grade).ToArray();
				Assert.Equal(16, field.AuxPeriod.Sum(p => p.Tacts.Length));
				Assert.Equal(melody, player.Gradeseq.Take(player.maxNote + 1));
				// Every chord of the 16 tacts was built: a chord that could not be has degrees of -1.
				Assert.All(player.ChordSeq, voice => Assert.All(voice, grade => Assert.True(grade > 0)));
				// The chord parts' range spans the chords of both melodies, and 5 grades more on top.
				int[] chords = player.ChordSeq.SelectMany(voice => voice).ToArray();
				Assert.Equal(new[] { chords.Min(), chords.Max() + 5 }, player.RhytmLimits);
			}
		}

		[Fact]
		public void A_tact_that_repeats_a_shorter_theme_takes_over_its_notes_and_fills_the_rest()
		{
			Tact tact = new Tact();
			tact.Initialize(220, new Field(new MainActivity()));
			// Cell 1 is one note of 2, so the bar gets four notes, the first copied from the theme's one.
			tact.Rhytm_Set(8, new[] { 1 }, 0, new int[0], 8, new[] { 2 });
			tact.Freq_Set(1, "First_of_Tact", "Last", new[] { 12, 22 }, new[] { 1, 2 }, new[] { 15 }, new[] { 2 }, "", "Strong-Weak", 15, 0);
			Assert.Equal(4, tact.Grade.Length);
		}

		[Fact]
		public void A_tact_whose_melody_sits_at_the_bottom_of_the_chord_table_is_harmonized()
		{
			Field field = Compose();
			Tact tact = field.AuxPeriod[0].Tacts[0];
			// Harm_Grades folds a melody that a repeat took down to -1 up to degree 6.
			Array.Fill(tact.Grade, 6);
			tact.Create_Harmonization(0, "");
			Assert.All(field.AuxPeriod[0].Grade_chord[0], chord => Assert.Equal(6, chord[0]));
		}
	}
}
