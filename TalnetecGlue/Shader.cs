/*
 * Holds the text of a vertex and a fragment GLSL shader, read from a file or given directly, and
 * turns them into one GL program. Build compiles each source through compile, attaches both, links
 * them, and keeps the program handle that Bind and the SetUniform overloads use. Both sources must
 * be set, and a GL context current, before Build runs. SetUniform writes to the program in use, so
 * Bind comes first.
 */
using System;
using System.IO;
using System.Text;
using Tao.OpenGl;

namespace Talnetec.Glue {
	/// <summary>
	/// GLSL program of a vertex and a fragment shader, given as files or as text.
	/// </summary>
	public class Shader {
		public string Name;

		private string vertexSource;
		private string fragmentSource;
		/// <summary>
		/// Zero until Build runs; glUseProgram with zero, as in UnBind, returns to fixed-function
		/// drawing.
		/// </summary>
		private int program;

		public Shader() {
		}

		public Shader(string name) {
			Name = name;
		}

		public void SetVertex(string filename) {
			vertexSource = File.ReadAllText(filename);
		}

		public void SetFragment(string filename) {
			fragmentSource = File.ReadAllText(filename);
		}

		public void SetVertexByString(string source) {
			vertexSource = source;
		}

		public void SetFragmentByString(string source) {
			fragmentSource = source;
		}

		/// <summary>
		/// Compiles both shaders and links them; throws with GL's info log when either fails.
		/// </summary>
		public void Build() {
			program = Gl.glCreateProgram();
			Gl.glAttachShader(program, compile(Gl.GL_VERTEX_SHADER, vertexSource, "vertex"));
			Gl.glAttachShader(program, compile(Gl.GL_FRAGMENT_SHADER, fragmentSource, "fragment"));
			Gl.glLinkProgram(program);
			int status;
			Gl.glGetProgramiv(program, Gl.GL_LINK_STATUS, out status);
			if (status == 0) {
				// The log is read into at most the builder's 4096-character capacity, so a longer
				// log is cut there.
				StringBuilder log = new StringBuilder(4096);
				int length;
				Gl.glGetProgramInfoLog(program, log.Capacity, out length, log);
				throw new Exception("shader " + Name + " does not link: " + log);
			}
		}

		private int compile(int type, string source, string kind) {
			int shader = Gl.glCreateShader(type);
			Gl.glShaderSource(shader, 1, new string[] { source }, IntPtr.Zero);
			Gl.glCompileShader(shader);
			int status;
			Gl.glGetShaderiv(shader, Gl.GL_COMPILE_STATUS, out status);
			if (status == 0) {
				StringBuilder log = new StringBuilder(4096);
				int length;
				Gl.glGetShaderInfoLog(shader, log.Capacity, out length, log);
				throw new Exception("shader " + Name + ": " + kind + " shader does not compile: " + log);
			}
			return shader;
		}

		public void Bind() {
			Gl.glUseProgram(program);
		}

		public static void UnBind() {
			Gl.glUseProgram(0);
		}

		public void SetUniform(string name, float value) {
			// A name the linked program does not use gets location -1, and GL ignores a uniform
			// set there without an error.
			Gl.glUniform1f(Gl.glGetUniformLocation(program, name), value);
		}

		public void SetUniform(string name, int value) {
			Gl.glUniform1i(Gl.glGetUniformLocation(program, name), value);
		}

		/// <summary>Sets a vec4 uniform.</summary>
		public void SetUniform(string name, float[] value) {
			// A count of 1 sends one vec4, taken from the first four floats of value.
			Gl.glUniform4fv(Gl.glGetUniformLocation(program, name), 1, value);
		}
	}
}
