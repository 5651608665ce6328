/*
 * Tests a running game through the StartedApp fixture, which xunit builds once and shares with
 * every test here, so all tests act on the same game, layer and speaker file. Each test calls the
 * layer or player directly, or advances the stubbed phone with Phone.Run, then checks sprite
 * positions and colors, written audio or drawn canvas lines. Changes a test makes, such as
 * reshuffled rows or applied effects, carry into later tests. Tests that stop playing resume it in
 * finally.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Views;
using AutoMusic;
using CocosSharp;
using Stubs;
using Xunit;

namespace AutoMusic.Tests
{
	public class GameTests : IClassFixture<StartedApp>
	{
		readonly StartedApp app;
		readonly GameLayer layer;

		public GameTests(StartedApp app)
		{
			this.app = app;
			// Taken once per test instance; xunit builds a new GameTests for each test but hands
			// every one the same fixture.
			layer = app.Game.layer;
		}

		[Fact]
		public void The_scene_holds_its_16_items_and_they_scroll_down()
		{
			CCSprite[] items = layer.pitems.Cast<CCSprite>().ToArray();
			Assert.Equal(16, items.Count(item => item.Parent == layer));
			// Only items above the bottom edge are compared, since a row leaving the screen is
			// moved back on top, which would raise its y.
			CCSprite[] above = items.Where(item => item.PositionY > 0).ToArray();
			float[] before = above.Select(item => item.PositionY).ToArray();
			Phone.Run(TimeSpan.FromSeconds(0.5));
			Assert.All(above.Zip(before), pair => Assert.True(pair.First.PositionY < pair.Second));
		}

		[Fact]
		public void A_row_that_leaves_the_screen_comes_back_on_top_reshuffled_and_shown_again()
		{
			int row = 0;
			float[] before = Enumerable.Range(0, 4).Select(t => layer.pitems[row, t].PositionY).ToArray();
			// One item is hidden and another given the hit color, so the call must undo both.
			layer.pitems[row, 1].Visible = false;
			layer.pitems[row, 2].Color = new CCColor3B(130, 130, 250);
			layer.generate_item(row);
			for (int t = 0; t < 4; t++)
			{
				// Each item rises by 4 × 540 = 2160.
				Assert.Equal(before[t] + 4 * 540, layer.pitems[row, t].PositionY);
				Assert.True(layer.pitems[row, t].Visible);
				Assert.Equal(new CCColor3B(170, 100, 250), layer.pitems[row, t].Color);
			}
			// Sorted because the reshuffle may put the items in any column order.
			float[] columns = Enumerable.Range(0, 4).Select(t => layer.pitems[row, t].PositionX).OrderBy(x => x).ToArray();
			// The centers of four 270-wide columns across 1080.
			Assert.Equal(new float[] { 135, 405, 675, 945 }, columns);
		}

		[Fact]
		public void The_hp_bar_shrinks_one_step_every_four_cells()
		{
			// Cell 4q starts a new step past the current one, and cell 4q + 3 stays in that step,
			// so it must not shrink the bar again.
			int q = layer.curr_q + 1;
			float before = layer.pbars[0].ScaleX;
			layer.Timer_Tick_manual(0, 4 * q, 0);
			float shrunk = layer.pbars[0].ScaleX;
			Assert.InRange(before - shrunk, 2, 3);
			layer.Timer_Tick_manual(0, 4 * q + 3, 0);
			Assert.Equal(shrunk, layer.pbars[0].ScaleX);
		}

		[Fact]
		public void Audio_is_written_at_the_tracks_rate_silent_until_the_first_hit_sounding_from_the_next_tact_and_clipped_when_loud()
		{
			long start = app.AudioBytes;
			Phone.Run(TimeSpan.FromSeconds(2));
			// 2 s at 88200 bytes per second is 176400 bytes, with 10% either way for timing.
			Assert.InRange(app.AudioBytes - start, 1.8 * StartedApp.BytesPerSecond, 2.2 * StartedApp.BytesPerSecond);

			Assert.True(app.BytesBeforeHit > StartedApp.BytesPerSecond);
			Assert.All(app.Samples(0, app.BytesBeforeHit), sample => Assert.Equal(0, sample));
			// A tact lasts under 7 s of audio.
			Assert.True(StartedApp.RunUntil(() => app.Samples(app.BytesAtNextTact, app.AudioBytes).Any(sample => sample != 0), 7));
			// With every part raised, the loud tones add up past the 16-bit range: the mix is
			// clipped, so no sample jumps across the range from one to the next.
			for (int type = 0; type < 4; type++)
				app.Game.player.Apply_Effect(0, type);
			long loud = app.AudioBytes;
			Phone.Run(TimeSpan.FromSeconds(8));
			// Interleaved stereo: samples i and i − 2 are one channel's consecutive frames, so a
			// jump past short.MaxValue means the sum wrapped around.
			short[] samples = app.Samples(loud, app.AudioBytes);
			Assert.DoesNotContain(Enumerable.Range(2, samples.Length - 2), i => Math.Abs(samples[i] - samples[i - 2]) > short.MaxValue);
		}

		[Fact]
		public void A_touch_move_brings_the_dot_to_that_x()
		{
			Phone.TouchMove(700, Phone.DisplayHeight / 2);
			Assert.True(StartedApp.RunUntil(() => Math.Abs(layer.curr_positions[0].X - 700) < 20, 5));
			// The dot moves only sideways, on the row line.
			Assert.Equal(1080 / 4, layer.curr_positions[0].Y);
		}

		[Fact]
		public void A_hit_lights_the_item_hides_the_rest_of_its_row_and_its_parts_play_from_the_next_tact()
		{
			// Hit[0] is the row, Hit[1] the column of the hit item.
			Assert.Equal(0, app.Hit[0]);
			Assert.Equal(new CCColor3B(130, 130, 250), app.RowColors[app.Hit[1]]);
			// Only the hit item is still shown in its row.
			Assert.Equal(Enumerable.Range(0, 4).Select(t => t == app.Hit[1]), app.RowVisible);
			Assert.DoesNotContain(true, app.LabelsVisible);
			// Every part is silent at the hit; part 0 comes in at the next tact.
			Assert.All(app.IntensityAtHit, intensity => Assert.Equal(0, intensity));
			Assert.Equal(1, app.IntensityAtNextTact[0]);
		}

		[Fact]
		public void Switch_Instrument_loads_the_other_sample_set_and_swaps_it_in()
		{
			app.Game.Stop_Playing();
			try
			{
				app.Game.player.Apply_Effect(1, 3);
				Phone.Run(TimeSpan.FromSeconds(2));
				app.Game.player.Apply_Effect(1, 0);
				// The violin's samples, c3 to c5, are swapped in.
				Assert.True(StartedApp.RunUntil(() => Enumerable.Range(15, 15).All(grade => app.Game.player.AudioBy[3, grade].Length == StartedApp.ToneBytes("Violin_vib_3-5")), 10));
				Assert.Equal("Violin_vib_3-5", app.Game.player.Instr_names[3]);
				// The bass starts on its second suggestion; the first, the contrabass, c1 to c4, is swapped in.
				app.Game.player.Apply_Effect(1, 1);
				Assert.True(StartedApp.RunUntil(() => Enumerable.Range(1, 22).All(grade => app.Game.player.AudioBy[4, grade].Length == StartedApp.ToneBytes("Contrabass_1-4")), 10));
				Assert.Equal("Contrabass_1-4", app.Game.player.Instr_names[4]);
			}
			finally
			{
				app.Game.Resume_Playing();
			}
		}

		[Fact]
		public void Accelerometer_readings_move_the_graphs_lines_while_playing()
		{
			Canvas drawn = null;
			// Keeps the latest canvas drawn by the graph view; draws of other views leave it as it
			// was.
			Action<View, Canvas> onDrawn = (view, canvas) => drawn = view == app.Game.graph ? canvas : drawn;
			Phone.Drawn += onDrawn;
			try
			{
				// Line 0's marker stands at the mean of the last readings' z, over 10 m/s² a
				// half-width (540) to the right.
				foreach (float z in new[] { 9.81f, 0 })
				{
					for (int i = 0; i < 10; i++)
					{
						// Gravity is split between y and z, so z alone moves the marker.
						Phone.Accelerometer(0, 9.81f - z, z);
						Phone.Run(TimeSpan.FromMilliseconds(20));
					}
					// 540 per 10 m/s² is 54 per m/s²: z = 9.81 gives about 530, z = 0 gives 0.
					Assert.InRange(drawn.Lines[1].StartX, z * 54 - 2, z * 54 + 2);
				}
				app.Game.Stop_Playing();
				Phone.Run(TimeSpan.FromMilliseconds(100));
				// Cleared after the stop has settled, so only a draw caused by the new reading
				// would set it.
				drawn = null;
				Phone.Accelerometer(0, 0, 9.81f);
				Phone.Run(TimeSpan.FromMilliseconds(100));
				Assert.Null(drawn);
			}
			finally
			{
				Phone.Drawn -= onDrawn;
				app.Game.Resume_Playing();
			}
		}

		[Fact]
		public void Stop_Playing_stops_the_scrolling_and_Resume_Playing_restarts_it()
		{
			// The topmost item, so within the second its y changes only by scrolling.
			CCSprite item = layer.pitems.Cast<CCSprite>().MaxBy(i => i.PositionY);
			app.Game.Stop_Playing();
			float stopped = item.PositionY;
			Phone.Run(TimeSpan.FromSeconds(0.5));
			Assert.Equal(stopped, item.PositionY);
			app.Game.Resume_Playing();
			Phone.Run(TimeSpan.FromSeconds(0.5));
			Assert.True(item.PositionY < stopped);
		}
	}
}
