// The host's part: starts AutoMusic as Android would, on the stand-ins in stubs/.
//   dotnet run --project example -- SECONDS [OUT.wav] [X ...]
// runs the UI thread for SECONDS, moves a finger to each X in turn (spread over the run) and feeds the
// accelerometer readings of a phone slowly tilted in the hand, then ends the game. The speaker's
// audio goes to OUT.wav (automusic.wav by default).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using AutoMusic;
using Stubs;

double seconds = double.Parse(args[0], CultureInfo.InvariantCulture);
Phone.Speaker = Path.GetFullPath(args.Length > 1 ? args[1] : "automusic.wav");
float[] xs = args.Skip(2).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();

MainActivity game = (MainActivity)Phone.Launch(typeof(MainActivity).Assembly);
Stopwatch clock = Stopwatch.StartNew();
int touches = 0, draws = 0;
Phone.Drawn += (view, canvas) => draws++;
for (int second = 1; second <= seconds; second++)
{
	while (clock.Elapsed.TotalSeconds < second)
	{
		if (touches < xs.Length && clock.Elapsed.TotalSeconds >= seconds * (touches + 1) / (xs.Length + 1))
			Phone.TouchMove(xs[touches++], Phone.DisplayHeight / 2);
		// Held leaning back, turned slowly left and right and back and forth.
		double t = clock.Elapsed.TotalSeconds, roll = 0.5 * Math.Sin(t * 2 * Math.PI / 8), pitch = 0.6 + 0.4 * Math.Sin(t * 2 * Math.PI / 11);
		Phone.Accelerometer((float)(9.81 * Math.Sin(roll)), (float)(9.81 * Math.Cos(roll) * Math.Cos(pitch)), (float)(9.81 * Math.Cos(roll) * Math.Sin(pitch)));
		Phone.Run(TimeSpan.FromMilliseconds(20));
	}
	if (game.layer != null)
	{
		GameLayer layer = game.layer;
		Console.WriteLine($"{second,3} s  dot x {layer.curr_positions[0].X,4:0}  last hit: row {layer.last_collistion[0]}, item {layer.last_collistion[1]}"
			+ $"  intensities {string.Join(" ", game.field.Intensity.Take(Player.Nelems))}  instruments {string.Join(" ", game.player.Instr_names)}"
			+ $"  tilt A {string.Join(" ", game.A.Select(a => a.ToString("0.00")))}  graph drawn {draws} times");
	}
}
Console.WriteLine($"Audio: {Phone.Speaker} ({(new FileInfo(Phone.Speaker).Length - 44) / (22050 * 4.0):0.0} s)");
game.EndGame();
