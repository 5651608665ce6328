/*
 * Declares a Melody type that holds no state.
 */
using Android.Content;
using Android.Content.Res;
namespace AutoMusic
{
	public class Melody
	{
		public Melody()
		{
		}
	}
}
