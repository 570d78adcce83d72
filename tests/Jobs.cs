using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Xunit;
using static ralvevan.tests.Game;

namespace ralvevan.tests {

	// one short test a job of the game, each running the built game on an input script
	public class Jobs {
		static readonly string[] ballSounds = { "red.wav", "green.wav", "blue.wav" };
		static readonly string[] hitSounds = { "beep1.wav", "beep2.wav", "beep3.wav" };

		/// <summary>
		/// The range is (from, to]: a tap going down at t and up at t + 1 is counted from t. Names
		/// are matched on music lines too.
		/// </summary>
		static bool Sounds(List<Played> played, int from, int to, params string[] names) {
			return played.Any(p => p.Tick > from && p.Tick <= to && names.Contains(p.Name));
		}

		static bool Sounds(List<Played> played, int from, int to) {
			return played.Any(p => p.Tick > from && p.Tick <= to && p.Kind == "sound");
		}

		[Fact]
		public void NewGame() {
			Clean();
			List<Played> played = Play(Tap(2, Anywhere), Tap(4, SkipTutorial), Tap(10, Normal), Tap(20, Normal), Tap(30, Normal), Quit(40));

			Played music = Assert.Single(played, p => p.Kind == "music");
			// 31 is the tick of the Up of the Normal tap at 30.
			Assert.Equal(31, music.Tick);
			Assert.Contains(music.Name, new[] { "loc.mp3", "tfoamw.mp3", "cb.mp3" });
			Save save = Save.Read();
			Assert.Equal(1, save.Difficulty);
			Assert.Equal(new[] { 4, 4, 4 }, save.Reserve);
			Assert.Equal(new[] { 2, 2, 2 }, save.Min);
			Assert.Equal(4, save.Rows);
			Assert.Equal(1, save.StageA);
			Assert.Equal(1, save.StageB);
			Assert.Equal(new[] { 2, 2, 2 }, Stats.Read().Base[1]);
		}

		[Fact]
		public void TutorialAndManual() {
			Clean();
			List<string[]> script = new List<string[]> { Tap(2, Anywhere), Tap(10, Normal), Tap(20, Normal), Tap(30, Normal), Tap(40, SkipTutorial), Tap(50, Normal), Tap(300, Book) };
			// Eight page taps, at 320 to 390.
			for (int page = 0; page < 8; page++)
				script.Add(Tap(320 + page * 10, Anywhere));
			script.Add(Quit(800));
			List<Played> played = Play(script.ToArray());

			// the taps on the pages did not reach the menu: the demo starts with the tap after the skip
			Assert.False(Sounds(played, 0, 50));
			Assert.True(Sounds(played, 50, 300));
			// the book shows the pages again; they hold the game until their last page is tapped at 390
			Assert.False(Sounds(played, 302, 389));
			Assert.True(Sounds(played, 390, 800));
		}

		[Fact]
		public void DifficultyMenu() {
			Clean();
			new Stats().Write();
			List<Played> played = Play(Tap(2, Anywhere), Tap(10, Easy), Tap(1500, Easy), Tap(1510, Easy), Quit(1520));

			Assert.True(Sounds(played, 10, 1500, ballSounds));
			Assert.True(Sounds(played, 10, 1500, hitSounds));
			// the second tap opened the base stats menu, whose Start stands where Easy stood
			Assert.Equal(1511, Assert.Single(played, p => p.Kind == "music").Tick);
		}

		[Fact]
		public void BaseStats() {
			Clean();
			new Stats().Write();
			Play(Tap(2, Anywhere), Tap(10, Normal), Tap(20, Normal), Tap(30, PowerUp), Tap(32, PowerUp), Tap(34, PowerUp),
				Tap(36, SpeedDown), Tap(40, Normal), Quit(50));

			// The same chosen stats are expected both in the save's Min and in row 1 (normal) of
			// batObj.save.
			Save save = Save.Read();
			Assert.Equal(new[] { 5, 2, 1 }, save.Min);
			Assert.Equal(new[] { 1, 4, 5 }, save.Reserve);
			Assert.Equal(new[] { 5, 2, 1 }, Stats.Read().Base[1]);
		}
	
		[Fact]
		public void ServingAndTheBat() {
			// Session's static constructor runs the game once for the whole test process, and this
			// test reads its fields.
			Assert.Equal(1, Session.OnfieldAfterReserveTap);
			Assert.Contains(Session.Printed, p => p.Tick == 151 && p.Name == "green.wav");
			// the ball waits until the tap in the disc shoots it off
			Assert.False(Sounds(Session.Printed, 151, 161, hitSounds));
			Assert.True(Sounds(Session.Printed, 161, 500, "beep2.wav"));
			// the tap outside the disc is the bat's new target, as far out as its reach allows
			Assert.Equal(FMath.Atan2(50, -150), Session.BatAngleTarget, 3);
			Assert.InRange(Session.BatDistanceTarget, 150f, 158.2f);
			// dragging turns the bat across the line between its target and the finger
			Vector2 line = (Session.Finger - Session.BatTarget).Normalize();
			// A zero dot product with the rotation's unit vector means the bat stands across the
			// target-to-finger line.
			Assert.Equal(0f, line.Dot(new Vector2(FMath.Cos(Session.BatRotationTarget), FMath.Sin(Session.BatRotationTarget))), 3);
		}

		[Fact]
		public void Playing() {
			Clean();
			new Stats().Write();
			// 100000 ticks must fit in Play's two-minute limit.
			List<Played> played = Game.Play(Tap(2, Anywhere), Tap(10, Normal), Quit(100000));

			foreach (string name in new[] { "beep1.wav", "travel.wav", "tsol.wav", "wallbreak.wav", "lost.wav" })
				Assert.Contains(played, p => p.Name == name);
		}

		[Fact]
		public void StageClear() {
			Clean();
			new Stats().Write();
			new Save { Mute = 1f, Reserve = new[] { 2, 3, 9 }, StageB = 2 }.Write();
			List<Played> played = Game.Play(Tap(2, Continue), Quit(300));

			List<Played> music = played.Where(p => p.Kind == "music").ToList();
			Assert.Equal(2, music.Count);
			Assert.Equal("loc.mp3", music[0].Name);
			Assert.NotEqual("loc.mp3", music[1].Name);
			Save save = Save.Read();
			Assert.Equal(3, save.StageB);
			// After the clear the first two reserves are one higher, and the third stays at 9.
			Assert.Equal(new[] { 3, 4, 9 }, save.Reserve);
			Assert.Equal(0.95f, save.Mute, 4);

			// a save at the last stage of a row count is continued at that stage, whose clear adds a row
			Clean();
			new Stats().Write();
			new Save { Mute = 1f, Difficulty = 0, Rows = 3, StageB = 5 }.Write();
			Game.Play(Tap(2, Continue), Quit(300));
			save = Save.Read();
			Assert.Equal(new[] { 2, 1, 4 }, new int[] { save.StageA, save.StageB, save.Rows });
			Assert.Equal(0.6f, save.Mute, 4);
		}

		[Fact]
		public void GameOver() {
			Clean();
			new Stats().Write();
			new Save { Reserve = new[] { 0, 0, 0 }, Difficulty = 2, Rows = 5, StageA = 3, StageB = 9 }.Write();
			List<Played> played = Game.Play(Tap(2, Continue), Tap(320, Anywhere), Tap(330, Anywhere), Tap(340, Hard), Tap(1500, Hard), Tap(1510, Hard), Quit(1520));

			// the title screen came back, then the difficulty menu, whose demo serves
			Assert.True(Sounds(played, 340, 1500, ballSounds));
			// sudden death deleted the save: the new game's save is the first of the pair, and starts at 1-1
			Assert.Equal(1, Check("check1") + Check("check2"));
			Save save = Save.Read();
			Assert.Equal(new[] { 1, 1 }, new int[] { save.StageA, save.StageB });
		}

		[Fact]
		public void ContinuingASave() {
			Clean();
			new Stats().Write();
			new Save { Reserve = new[] { 0, 2, 0 }, Difficulty = 0, Rows = 3, StageA = 2, StageB = 3, Playing = 3 }.Write();
			// The red reserve is 0, so the tap on Red must serve nothing, and Green serves next.
			List<Played> played = Game.Play(Tap(2, Continue), Tap(150, Red), Tap(160, Green), Quit(170));

			Assert.Equal("bie.mp3", Assert.Single(played, p => p.Kind == "music").Name);
			Assert.Equal("green.wav", played.First(p => p.Tick > 150).Name);
			Assert.DoesNotContain(played, p => p.Name == "red.wav");
		}

		[Fact]
		public void HighScores() {
			Clean();
			new Stats().Write();
			Hiscores.Write(5, 0, 7);
			new Save { Mute = 0.1f }.Write();
			Game.Play(Tap(2, Continue), Tap(150, Red), Tap(160, Disc), Tap(170, Hard), Quit(3000));

			long[] saved = Hiscores.Read();
			Assert.True(saved[1] > 0);
			// Easy and hard were not played, so their scores must be unchanged.
			Assert.Equal(5, saved[0]);
			Assert.Equal(7, saved[2]);
			// the next start reads them back
			new displayObj.scoreObj(10);
			displayObj.scoreObj.showHighscore(1, null);
			Assert.Equal(saved[1], displayObj.scoreObj.target);
		}

		[Fact]
		public void HeadphoneMode() {
			Clean();
			new Stats().Write();
			Game.Play(Tap(2, Anywhere), Tap(10, Game.Headphones), Tap(20, Normal), Tap(30, Normal), Tap(40, Normal), Quit(50));
			Assert.Equal(0, Stats.Read().Headphones);

			// No Clean here: this run starts from the stats the first run saved.
			Game.Play(Tap(2, TitleHeadphones), Tap(10, Continue), Quit(20));
			Assert.Equal(1, Stats.Read().Headphones);

			// the tap on Skip that leaves the first tutorial is not read again by the menu under it
			Clean();
			Game.Play(Tap(2, Anywhere), Tap(4, SkipLabel), Tap(10, Normal), Tap(20, Normal), Tap(30, Normal), Quit(40));
			Assert.Equal(1, Stats.Read().Headphones);
		}

		[Fact]
		public void Tilt() {
			// Both modes are run: with headphones on, the upside-down serve must mirror the pan;
			// with them off, it must keep it.
			foreach (byte headphones in new byte[] { 1, 0 }) {
				Clean();
				new Stats { Headphones = headphones }.Write();
				new Save().Write();
				// The tilt makes the stub's acceleration (0, 1, 0), the opposite of its starting
				// (0, -1, 0). The next tap hits Red mirrored through the centre, (-230, 130).
				List<Played> played = Game.Play(Tap(2, Continue), Tap(150, Red), new[] { "200 tilt 0 1 0" },
					Tap(250, new[] { -Red[0], -Red[1] }), Tap(270, Red), Quit(280));

				// upside down, the reserve balls stand in the opposite corner
				List<Played> serves = played.Where(p => p.Name == "red.wav").ToList();
				Assert.Equal(new[] { 151, 251 }, serves.Select(p => p.Tick));
				Assert.Contains(played, p => p.Tick == 271 && p.Name == "whoosh.wav");
				Assert.NotEqual(0f, serves[0].Pan);
				// Host.Format prints three decimals, hence the precision of 3.
				Assert.Equal(headphones > 0 ? -serves[0].Pan : serves[0].Pan, serves[1].Pan, 3);
			}
		}
	}

	// the game driven in this process as AppMain.Main drives it, for what only its fields show
	static class Session {
		public static List<Played> Printed;
		public static int OnfieldAfterReserveTap;
		public static float BatAngleTarget, BatDistanceTarget, BatRotationTarget;
		public static Vector2 BatTarget;
		/// <summary>
		/// The script's Move point is built from this, so the test compares the bat with the same
		/// point.
		/// </summary>
		public static readonly Vector2 Finger = new Vector2(-150, 120);
		static int tick;

		static Session() {
			Clean();
			new Stats().Write();
			new Save().Write();
			// Set before Initialize, because the stub reads PSM_INPUT once, at its first tick, and
			// never again in this process.
			System.Environment.SetEnvironmentVariable("PSM_INPUT", Script(new[] { Tap(2, Continue), Tap(150, Green), Tap(160, Disc), Tap(170, Hard),
				new[] { Touch(180, Hard, "Down"), Touch(185, new[] { Finger.X, Finger.Y }, "Move"), Touch(190, Disc, "Up") } }));
			StringWriter printed = new StringWriter();
			TextWriter console = System.Console.Out;
			// Captures the speaker's printout from the game run in this process, and is restored
			// after RunTo(500).
			System.Console.SetOut(printed);
			AppMain.Initialize();
			tick = 2;
			AppMain.Render();
			RunTo(151);
			// Read at 151, the Up of the tap on Green.
			OnfieldAfterReserveTap = ballObj.onfield;
			RunTo(171);
			BatAngleTarget = AppMain.bat.anglePos.target;
			BatDistanceTarget = AppMain.bat.distance.target;
			RunTo(186);
			BatTarget = AppMain.bat.tarPos * AppMain.bat.distance.target;
			BatRotationTarget = AppMain.bat.rotation.target;
			RunTo(500);
			System.Console.SetOut(console);
			Printed = Played.Parse(printed.ToString());
		}

		static void RunTo(int last) {
			while (tick < last) {
				// Each pass moves the stub's tick by one, then updates and renders like a pass of
				// the game loop.
				SystemEvents.CheckEvents();
				tick++;
				AppMain.Update();
				AppMain.Render();
			}
		}
	}
}
