/*
 * Lets xUnit tests run the built game as a child process and check what it prints and saves. A
 * test builds tick-stamped script lines with Tap, Touch and Quit, and Play writes them to a temp
 * file named in PSM_INPUT, then parses the game's speaker lines into Played entries. Save, Stats
 * and Hiscores write the game's save files before a run and read them back after it. They do this
 * through Write and Newest, which deal with each file's pair of copies and their check bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

// the game keeps its state in static fields and in /Documents
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ralvevan.tests {

	// a line that the stand-in's speaker printed: TICK sound NAME pan P volume V rate R, or TICK music NAME volume V
	public class Played {
		public int Tick;
		public string Kind;
		public string Name;
		public float Pan;

		/// <summary>
		/// Each nonempty line gives one entry, and Trim drops a trailing carriage return. A sound's
		/// pan is its fifth word, so '12 sound red.wav pan -0.5 volume 1 rate 1' gives Pan -0.5,
		/// while a music line keeps Pan at 0.
		/// </summary>
		public static List<Played> Parse(string output) {
			List<Played> played = new List<Played>();
			foreach (string line in output.Split('\n', StringSplitOptions.RemoveEmptyEntries)) {
				string[] w = line.Trim().Split(' ');
				Played p = new Played { Tick = int.Parse(w[0]), Kind = w[1], Name = w[2] };
				if (p.Kind == "sound")
					p.Pan = float.Parse(w[4], CultureInfo.InvariantCulture);
				played.Add(p);
			}
			return played;
		}
	}

	public static class Game {
		public const string Documents = "/Documents";

		// places on the screen in the game's coordinates, from (-256, -144) to (256, 144)
		public static readonly float[] Anywhere = { 150, 0 };
		public static readonly float[] Continue = { -150, 100 };
		public static readonly float[] TitleHeadphones = { 0, 100 };
		public static readonly float[] SkipTutorial = { -50, 130 };
		// the label Skip on the tutorial pages, over the menus' headphone icon
		public static readonly float[] SkipLabel = { -192, 123 };
		public static readonly float[] Easy = { -150, -50 };
		public static readonly float[] Normal = { -150, 0 };
		public static readonly float[] Hard = { -150, 50 };
		public static readonly float[] Book = { -231, 119 };
		public static readonly float[] Headphones = { -181, 119 };
		public static readonly float[] PowerUp = { 225, 0 };
		public static readonly float[] SpeedDown = { -25, 100 };
		// the reserve balls while the display is upright
		public static readonly float[] Red = { 230, -130 };
		public static readonly float[] Green = { 230, -100 };
		public static readonly float[] Disc = { 0, 0 };

		// a touch down at the tick and up at the next
		public static string[] Tap(int tick, float[] at) {
			return new[] { Touch(tick, at, "Down"), Touch(tick + 1, at, "Up") };
		}

		public static string Touch(int tick, float[] at, string status) {
			return tick + " " + (at[0] / 512f).ToString(CultureInfo.InvariantCulture) + " " + (at[1] / 288f).ToString(CultureInfo.InvariantCulture) + " " + status;
		}

		/// <summary>
		/// Deletes the files of /Documents but not its subfolders, so a run finds no save, stats or
		/// high scores unless the test writes them.
		/// </summary>
		public static void Clean() {
			Directory.CreateDirectory(Documents);
			foreach (string f in Directory.GetFiles(Documents))
				File.Delete(f);
		}

		public static string Script(IEnumerable<string[]> events) {
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, events.SelectMany(e => e));
			return file;
		}

		// runs the built game on the input script until its quit line
		public static List<Played> Play(params string[][] events) {
			ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "ralvevan.dll"));
			start.RedirectStandardOutput = true;
			start.Environment["PSM_INPUT"] = Script(events);
			using (Process game = Process.Start(start)) {
				// If the game keeps its output open past two minutes, WaitAsync fails with a
				// TimeoutException, which Result throws inside an AggregateException.
				string output = game.StandardOutput.ReadToEndAsync().WaitAsync(TimeSpan.FromMinutes(2)).Result;
				game.WaitForExit();
				Assert.Equal(0, game.ExitCode);
				return Played.Parse(output);
			}
		}

		public static string[] Quit(int tick) {
			return new[] { tick + " quit" };
		}

		// of a pair of save files, the one whose check byte is higher, as the game loads it
		public static byte[] Newest(string name1, string name2, string check1, string check2) {
			// A missing check file counts as 0, and a tie picks name2. After Write alone, check1
			// holds 1 and check2 is absent, so name1 is read. If the chosen file is missing, the
			// result is null.
			int[] check = { Check(check1), Check(check2) };
			string file = Path.Combine(Documents, check[0] > check[1] ? name1 : name2);
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}

		public static int Check(string name) {
			string file = Path.Combine(Documents, name);
			return File.Exists(file) ? File.ReadAllBytes(file)[0] : 0;
		}

		/// <summary>
		/// Always writes the first copy and sets its check to 1; any second copy and its check are
		/// left as they are.
		/// </summary>
		public static void Write(string name, string check, byte[] bytes) {
			File.WriteAllBytes(Path.Combine(Documents, name), bytes);
			File.WriteAllBytes(Path.Combine(Documents, check), new byte[] { 1 });
		}
	}

	// the layout of AppMain.save
	public class Save {
		public int[] Reserve = { 3, 3, 3 };
		public int[] Min = { 2, 2, 2 };
		public int[] Stat = { 2, 2, 2 };
		public float Mute = 0.6f;
		public int Rows = 4;
		public int Difficulty = 1;
		public long Score;
		public int FieldShape;
		public int Where = 105;
		public ushort StageA = 1;
		public ushort StageB = 1;
		public short Playing;

		public void Write() {
			// 84 bytes in the machine's byte order. Reserve, Min and Stat are three ints each from
			// 0, 12 and 24; then Mute at 36, Rows 40, Difficulty 44, Score as a long at 48 and
			// FieldShape 60. Next come -1 at 64 and 68, Where 72, the stages as ushorts at 76 and
			// 78, and Playing as a short at 80. Bytes 56 to 59, 82 and 83 stay zero.
			byte[] b = new byte[84];
			for (int i = 0; i < 3; i++) {
				BitConverter.TryWriteBytes(b.AsSpan(i * 4), Reserve[i]);
				BitConverter.TryWriteBytes(b.AsSpan(12 + i * 4), Min[i]);
				BitConverter.TryWriteBytes(b.AsSpan(24 + i * 4), Stat[i]);
			}
			BitConverter.TryWriteBytes(b.AsSpan(36), Mute);
			BitConverter.TryWriteBytes(b.AsSpan(40), Rows);
			BitConverter.TryWriteBytes(b.AsSpan(44), Difficulty);
			BitConverter.TryWriteBytes(b.AsSpan(48), Score);
			BitConverter.TryWriteBytes(b.AsSpan(60), FieldShape);
			BitConverter.TryWriteBytes(b.AsSpan(64), -1);
			BitConverter.TryWriteBytes(b.AsSpan(68), -1);
			BitConverter.TryWriteBytes(b.AsSpan(72), Where);
			BitConverter.TryWriteBytes(b.AsSpan(76), StageA);
			BitConverter.TryWriteBytes(b.AsSpan(78), StageB);
			BitConverter.TryWriteBytes(b.AsSpan(80), Playing);
			Game.Write("savefile1", "check1", b);
		}

		/// <summary>
		/// Reads back only Reserve, Min, Mute, Rows, Difficulty and the two stages from the copy
		/// Newest picks. The other fields keep their defaults, and with no save the result is null.
		/// </summary>
		public static Save Read() {
			byte[] b = Game.Newest("savefile1", "savefile2", "check1", "check2");
			if (b == null)
				return null;
			Save s = new Save();
			for (int i = 0; i < 3; i++) {
				s.Reserve[i] = BitConverter.ToInt32(b, i * 4);
				s.Min[i] = BitConverter.ToInt32(b, 12 + i * 4);
			}
			s.Mute = BitConverter.ToSingle(b, 36);
			s.Rows = BitConverter.ToInt32(b, 40);
			s.Difficulty = BitConverter.ToInt32(b, 44);
			s.StageA = BitConverter.ToUInt16(b, 76);
			s.StageB = BitConverter.ToUInt16(b, 78);
			return s;
		}
	}

	// the layout of batObj.save: the base stats of each difficulty, then the headphone mode
	public class Stats {
		public int[][] Base = { new[] { 4, 4, 4 }, new[] { 2, 2, 2 }, new[] { 1, 1, 1 } };
		public byte Headphones = 1;

		public void Write() {
			// Nine ints, with difficulty i and stat j at i * 12 + j * 4, so normal's third stat
			// sits at 20; the headphone byte follows at 36.
			byte[] b = new byte[37];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					BitConverter.TryWriteBytes(b.AsSpan(i * 12 + j * 4), Base[i][j]);
			b[36] = Headphones;
			Game.Write("stats1", "statcheck1", b);
		}

		public static Stats Read() {
			byte[] b = Game.Newest("stats1", "stats2", "statcheck1", "statcheck2");
			Stats s = new Stats();
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					s.Base[i][j] = BitConverter.ToInt32(b, i * 12 + j * 4);
			s.Headphones = b[36];
			return s;
		}
	}

	// the layout of displayObj.scoreObj.save: the high score of each difficulty
	public static class Hiscores {
		public static void Write(long easy, long normal, long hard) {
			byte[] b = new byte[24];
			BitConverter.TryWriteBytes(b.AsSpan(0), easy);
			BitConverter.TryWriteBytes(b.AsSpan(8), normal);
			BitConverter.TryWriteBytes(b.AsSpan(16), hard);
			Game.Write("hiscores1", "hicheck1", b);
		}

		public static long[] Read() {
			byte[] b = Game.Newest("hiscores1", "hiscores2", "hicheck1", "hicheck2");
			return new[] { BitConverter.ToInt64(b, 0), BitConverter.ToInt64(b, 8), BitConverter.ToInt64(b, 16) };
		}
	}
}
