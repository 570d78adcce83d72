// Stand-in for the PSM SDK (Sce.PlayStation.Core.Graphics): the renderer. It draws nothing;
// it keeps only the sizes that the game reads back. What was disposed can't be set on the context.
using System;
using System.IO;

namespace Sce.PlayStation.Core.Graphics {

	public enum DrawMode { Lines, LineStrip, Triangles, TriangleStrip, TriangleFan }
	public enum EnableMode { Blend }
	public enum BlendFuncMode { Add }
	public enum BlendFuncFactor { SrcAlpha, OneMinusSrcAlpha, DstAlpha }
	public enum PixelFormat { Rgba }
	public enum PixelBufferOption { Renderable }
	public enum TextureFilterMode { Disabled }
	public enum TextureWrapMode { Repeat, ClampToEdge }
	public enum VertexFormat { Float2, Float3, Float4 }

	public class GraphicsContext {
		// the PS Vita's screen
		public FrameBuffer Screen = new FrameBuffer(960, 544);

		public void SetFrameBuffer(FrameBuffer buffer) {
			Use(buffer.disposed, buffer);
		}
		public void SetViewport(int x, int y, int width, int height) { }
		public void SetClearColor(float r, float g, float b, float a) { }
		public void Clear() { }
		public void Enable(EnableMode mode) { }
		public void SetBlendFunc(BlendFuncMode mode, BlendFuncFactor source, BlendFuncFactor destination) { }
		public void SetShaderProgram(ShaderProgram program) {
			Use(program.disposed, program);
		}

		public void SetVertexBuffer(int index, VertexBuffer buffer) {
			Use(buffer.disposed, buffer);
		}

		public void SetTexture(int index, Texture2D texture) {
			Use(texture.disposed, texture);
		}
		/// <summary>
		/// Clear, DrawArrays and SwapBuffers do nothing in this stub, unlike the SDK's context,
		/// which renders and presents. The Set calls that take a resource only check, through Use,
		/// that it was not disposed.
		/// </summary>
		public void DrawArrays(DrawMode mode, int first, int count) { }
		public void SwapBuffers() { }

		static void Use(bool disposed, object resource) {
			if (disposed)
				throw new ObjectDisposedException(resource.GetType().Name);
		}

		// nothing is drawn, so every pixel read is black
		public void ReadPixels(byte[] pixels, PixelFormat format, int x, int y, int width, int height) {
			Array.Clear(pixels, 0, pixels.Length);
		}
	}

	public class FrameBuffer : IDisposable {
		internal bool disposed;
		public void Dispose() { disposed = true; }

		public int Width;
		public int Height;

		public FrameBuffer() { }

		internal FrameBuffer(int width, int height) {
			Width = width;
			Height = height;
		}

		public void SetColorTarget(Texture2D texture, int level) {
			Width = texture.Width;
			Height = texture.Height;
		}
	}

	public class Texture2D : IDisposable {
		internal bool disposed;
		public void Dispose() { disposed = true; }

		public int Width;
		public int Height;

		// a PNG file: its size is read from the IHDR chunk; a missing file throws FileNotFoundException
		public Texture2D(string filename, bool mipmap) {
			byte[] header = new byte[24];
			using (FileStream f = File.OpenRead(Host.File(filename)))
				f.ReadExactly(header, 0, header.Length);
			Width = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
			Height = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
		}

		public Texture2D(int width, int height, bool mipmap, PixelFormat format) {
			Width = width;
			Height = height;
		}

		public Texture2D(int width, int height, bool mipmap, PixelFormat format, PixelBufferOption option) : this(width, height, mipmap, format) { }

		/// <summary>
		/// SetPixels stores nothing here, while the SDK's texture takes the pixel data.
		/// </summary>
		public void SetPixels(int level, byte[] pixels) { }
		public void SetPixels(int level, byte[] pixels, int x, int y, int width, int height) { }
		public void SetFilter(TextureFilterMode filter) { }
		public void SetWrap(TextureWrapMode wrap) { }
	}

	public class ShaderProgram : IDisposable {
		internal bool disposed;
		public void Dispose() { disposed = true; }

		public ShaderProgram(string filename) {
			Host.CheckFile(filename);
		}

		public void SetUniformBinding(int index, string name) { }
		public void SetAttributeBinding(int index, string name) { }

		/// <summary>
		/// FindUniform gives 0 for every name in this stub, whereas the SDK's program looks the
		/// name up among its uniforms.
		/// </summary>
		public int FindUniform(string name) {
			return 0;
		}

		public void SetUniformValue(int index, ref Matrix4 value) { }
		public void SetUniformValue(int index, float value) { }
		public void SetUniformValue(int index, int value) { }
		public void SetUniformValue(int index, float[] value) { }
	}

	public class VertexBuffer : IDisposable {
		internal bool disposed;
		public void Dispose() { disposed = true; }

		public VertexBuffer(int vertexCount, params VertexFormat[] formats) { }
		public VertexBuffer(int vertexCount, int indexCount, params VertexFormat[] formats) { }

		public void SetVertices(int stream, float[] vertices, int to, int from, int count) { }
		public void SetIndices(ushort[] indices, int to, int from, int count) { }
	}
}
