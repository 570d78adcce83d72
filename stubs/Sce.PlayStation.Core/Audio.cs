// Stand-in for the PSM SDK (Sce.PlayStation.Core.Audio): the speaker. It plays nothing and
// prints a line on standard output for each sound and piece of music that starts.
using System;

namespace Sce.PlayStation.Core.Audio {

	/// <summary>
	/// Every Dispose in this file does nothing, so a disposed sound or music can still make a
	/// player.
	/// </summary>
	public class Sound : IDisposable {
		string file;

		public Sound(string filename) {
			Host.CheckFile(filename);
			file = filename;
		}

		public SoundPlayer CreatePlayer() {
			return new SoundPlayer(file);
		}

		public void Dispose() {
		}
	}

	public class SoundPlayer : IDisposable {
		string file;
		public float PlaybackRate = 1f;
		public float Pan;
		public float Volume = 1f;

		internal SoundPlayer(string filename) {
			file = filename;
		}

		public void Play() {
			Host.Print("sound", file, "pan " + Host.Format(Pan) + " volume " + Host.Format(Volume) + " rate " + Host.Format(PlaybackRate));
		}

		public void Dispose() {
		}
	}

	public class Bgm : IDisposable {
		string file;

		public Bgm(string filename) {
			Host.CheckFile(filename);
			file = filename;
		}

		public BgmPlayer CreatePlayer() {
			return new BgmPlayer(file);
		}

		public void Dispose() {
		}
	}

	public class BgmPlayer : IDisposable {
		string file;
		public bool Loop;
		public float Volume = 1f;

		internal BgmPlayer(string filename) {
			file = filename;
		}

		public void Play() {
			Host.Print("music", file, "volume " + Host.Format(Volume));
		}

		public void Dispose() {
		}
	}
}
