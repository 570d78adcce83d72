// Stand-in for the PSM runtime: the ticks, the input script, the speaker's printout and the
// game's folders /Application (read-only, beside the program) and /Documents (writable).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.Core {

	internal static class Host {
		internal static int Tick;
		internal static List<TouchData> Touches = new List<TouchData>();
		internal static Vector3 Acceleration = new Vector3(0f, -1f, 0f);
		static Dictionary<int, List<string[]>> events;

		static Host() {
			Directory.CreateDirectory("/Documents");
		}

		// the script named by PSM_INPUT, read at the first tick
		static void Load() {
			events = new Dictionary<int, List<string[]>>();
			string script = System.Environment.GetEnvironmentVariable("PSM_INPUT");
			if (string.IsNullOrEmpty(script))
				return;
			foreach (string line in System.IO.File.ReadAllLines(script)) {
				string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length < 2 || words[0].StartsWith("#"))
					continue;
				int tick = int.Parse(words[0], CultureInfo.InvariantCulture);
				if (!events.ContainsKey(tick))
					events[tick] = new List<string[]>();
				events[tick].Add(words);
			}
		}

		// the game's path /Application/NAME is the folder Application beside the program
		internal static string File(string path) {
			if (path.StartsWith("/Application/"))
				return Path.Combine(AppContext.BaseDirectory, "Application", path.Substring("/Application/".Length));
			return path;
		}

		internal static void CheckFile(string path) {
			if (!System.IO.File.Exists(File(path)))
				throw new FileNotFoundException("no such file", path);
		}

		static float Number(string word) {
			return float.Parse(word, CultureInfo.InvariantCulture);
		}

		internal static void NextTick() {
			if (events == null)
				Load();
			Tick++;
			// Touches are replaced at every tick, so a touch is reported only at the tick its
			// script line names. On the real device, a finger held down keeps reporting on each
			// frame until it is lifted.
			Touches = new List<TouchData>();
			List<string[]> now;
			if (!events.TryGetValue(Tick, out now))
				return;
			foreach (string[] e in now) {
				if (e[1] == "quit") {
					Console.Out.Flush();
					System.Environment.Exit(0);
				}
				else if (e[1] == "tilt")
					Acceleration = new Vector3(Number(e[2]), Number(e[3]), Number(e[4]));
				else {
					TouchData touch = new TouchData();
					touch.X = Number(e[1]);
					touch.Y = Number(e[2]);
					touch.Status = (TouchStatus)Enum.Parse(typeof(TouchStatus), e[3]);
					Touches.Add(touch);
				}
			}
		}

		internal static void Print(string what, string path, string values) {
			Console.WriteLine(Tick + " " + what + " " + Path.GetFileName(path) + " " + values);
		}

		internal static string Format(float f) {
			return f.ToString("0.###", CultureInfo.InvariantCulture);
		}
	}
}
