// Stand-in for Android's Android.Hardware sensors (Mono.Android), which don't run here. The phone
// (Stubs.Phone) hands its readings to the registered listeners on the UI thread.
using System;
using System.Collections.Generic;

namespace Android.Hardware
{
	public enum SensorType { Accelerometer = 1 }

	public enum SensorStatus { Unreliable, AccuracyLow, AccuracyMedium, AccuracyHigh }

	public enum SensorDelay { Game = 1 }

	public class Sensor : Java.Lang.Object
	{
		internal Sensor(SensorType type)
		{
			Type = type;
		}

		public SensorType Type { get; }
	}

	public class SensorEvent : Java.Lang.Object
	{
		internal SensorEvent(Sensor sensor, IList<float> values)
		{
			Sensor = sensor;
			Values = values;
		}

		public Sensor Sensor { get; }
		public IList<float> Values { get; }
	}

	public interface ISensorEventListener
	{
		void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
		void OnSensorChanged(SensorEvent e);
	}

	public class SensorManager : Java.Lang.Object
	{
		readonly Sensor accelerometer = new Sensor(SensorType.Accelerometer);
		readonly List<(ISensorEventListener Listener, Sensor Sensor)> listeners = new List<(ISensorEventListener, Sensor)>();

		public Sensor GetDefaultSensor(SensorType type)
		{
			return type == SensorType.Accelerometer ? accelerometer : null;
		}

		public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rateUs)
		{
			listeners.Add((listener, sensor));
			return true;
		}

		internal void Deliver(SensorType type, float[] values)
		{
			foreach ((ISensorEventListener listener, Sensor sensor) in listeners.ToArray())
			{
				if (sensor.Type == type)
					listener.OnSensorChanged(new SensorEvent(sensor, values));
			}
		}

		/// <summary>
		/// The rotation matrix R (3×3, row-major) from the device to the world frame (x east, y
		/// north, z up), from gravity and the geomagnetic field. False when the phone is in free
		/// fall or the field is parallel to gravity. The inclination matrix I is not computed: no
		/// caller reads it.
		/// </summary>
		public static bool GetRotationMatrix(float[] R, float[] I, float[] gravity, float[] geomagnetic)
		{
			float ax = gravity[0], ay = gravity[1], az = gravity[2];
			float ex = geomagnetic[0], ey = geomagnetic[1], ez = geomagnetic[2];
			float hx = ey * az - ez * ay, hy = ez * ax - ex * az, hz = ex * ay - ey * ax;
			float normH = MathF.Sqrt(hx * hx + hy * hy + hz * hz);
			float normA = MathF.Sqrt(ax * ax + ay * ay + az * az);
			if (normH < 0.1f || normA == 0)
				return false;
			hx /= normH; hy /= normH; hz /= normH;
			ax /= normA; ay /= normA; az /= normA;
			float mx = ay * hz - az * hy, my = az * hx - ax * hz, mz = ax * hy - ay * hx;
			float[] rotation = { hx, hy, hz, mx, my, mz, ax, ay, az };
			rotation.CopyTo(R, 0);
			return true;
		}

		/// <summary>Azimuth, pitch and roll in radians from a rotation matrix.</summary>
		public static float[] GetOrientation(float[] R, float[] values)
		{
			values[0] = MathF.Atan2(R[1], R[4]);
			values[1] = MathF.Asin(-R[7]);
			values[2] = MathF.Atan2(-R[6], R[8]);
			return values;
		}
	}
}
