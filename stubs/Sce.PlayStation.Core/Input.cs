// Stand-in for the PSM SDK (Sce.PlayStation.Core.Input): the touch screen and the accelerometer,
// fed by the input script.
using System.Collections.Generic;

namespace Sce.PlayStation.Core.Input {

	public enum TouchStatus {
		None,
		Down,
		Up,
		Move
	}

	// X and Y from -0.5 to 0.5 around the screen's centre
	public struct TouchData {
		public float X;
		public float Y;
		public TouchStatus Status;
	}

	public static class Touch {
		// the touches of the current tick
		public static List<TouchData> GetData(int deviceIndex) {
			return new List<TouchData>(Host.Touches);
		}
	}

	public struct MotionData {
		public Vector3 Acceleration;
	}

	public static class Motion {
		public static MotionData GetData(int deviceIndex) {
			MotionData data = new MotionData();
			data.Acceleration = Host.Acceleration;
			return data;
		}
	}
}
