// Stand-in for the PSM SDK (Sce.PlayStation.Core.Environment): the host's events and settings.
using System.Globalization;

namespace Sce.PlayStation.Core.Environment {

	public static class SystemEvents {
		// one call a pass of a game loop: the next tick of the input script
		public static void CheckEvents() {
			Host.NextTick();
		}
	}

	public static class SystemParameters {
		// the machine's culture, such as en-US, de-DE or ja-JP
		public static string Language {
			get { return CultureInfo.CurrentCulture.Name; }
		}
	}
}
