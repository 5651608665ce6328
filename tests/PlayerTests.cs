/*
 * Checks that Name_from_Grade counts seven notes per octave from c1, so grades 1, 8 and 50 give
 * c1, c2 and c8.
 */
using System.Linq;
using AutoMusic;
using Xunit;

namespace AutoMusic.Tests
{
	public class PlayerTests
	{
		[Fact]
		public void Grades_name_the_sample_files_by_note_and_octave()
		{
			Player player = new Player(null);
			Assert.Equal(new[] { "c1", "b1", "c2", "d2", "c8" }, new[] { 1, 7, 8, 9, 50 }.Select(player.Name_from_Grade));
		}
	}
}
