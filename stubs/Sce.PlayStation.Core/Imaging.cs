// Stand-in for the PSM SDK (Sce.PlayStation.Core.Imaging): text drawing. It draws nothing;
// text sizes are worked out from the font's size.
using System;

namespace Sce.PlayStation.Core.Imaging {

	public enum FontAlias { System }
	public enum FontStyle { Regular, Bold }
	public enum ImageMode { Rgba }

	public struct FontMetrics {
		public int Height;
	}

	public class Font : IDisposable {
		int size;
		public FontMetrics Metrics;

		/// <summary>
		/// Height is always a fixed 5/4 of the size (16 gives 20), not measured from a real font.
		/// </summary>
		public Font(FontAlias alias, int size, FontStyle style) {
			this.size = size;
			Metrics.Height = size * 5 / 4;
		}

		public void Dispose() {
		}

		// half the size a character, the whole size for a wide (CJK) one
		public int GetTextWidth(string text, int offset, int length) {
			int width = 0;
			for (int i = offset; i < offset + length; i++)
				width += text[i] >= '\u2e80' ? size : size / 2;
			return width;
		}
	}

	public struct ImageSize {
		public int Width;
		public int Height;

		public ImageSize(int width, int height) {
			Width = width;
			Height = height;
		}
	}

	public struct ImageColor {
		public int R, G, B, A;

		public ImageColor(int r, int g, int b, int a) {
			R = r;
			G = g;
			B = b;
			A = a;
		}
	}

	public struct ImagePosition {
		public int X, Y;

		public ImagePosition(int x, int y) {
			X = x;
			Y = y;
		}
	}

	public class Image : IDisposable {
		ImageSize size;

		public Image(ImageMode mode, ImageSize size, ImageColor color) {
			this.size = size;
		}

		public void DrawText(string text, ImageColor color, Font font, ImagePosition position) { }

		public byte[] ToBuffer() {
			return new byte[size.Width * size.Height * 4];
		}

		public void Dispose() { }
	}
}
