/*
 * Windows Forms backend: a form hosts a docked OpenGL control whose key, mouse and resize events
 * are forwarded to KeyBoard, Mouse and Resize. Init must run before Display, since it wires the
 * handlers, creates the GL context and shows the form. Display pumps pending window messages each
 * frame and sets Quit once the form has been closed.
 */
using System;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;
using System.Drawing;

namespace Talnetec.Video {

    public class VideoWin32 : Video {
		int lastx;
		int lasty;

		private System.Windows.Forms.Form form;
		private SimpleOpenGlControl glc;
		public VideoWin32() {
			form = new System.Windows.Forms.Form();
			glc = new Tao.Platform.Windows.SimpleOpenGlControl();
		}
		~VideoWin32 () {
			Console.WriteLine("videowin32 destructor called");
		}
		/// <summary>
		/// Entering fullscreen only moves the form to the origin and removes its border without
		/// changing its size, and leaving restores a sizable border.
		/// </summary>
		protected override void setFullscreen() {
			if (FullScreen) {
				form.Location = new System.Drawing.Point(0, 0);
				form.FormBorderStyle=FormBorderStyle.None;
			} else {
				form.FormBorderStyle=FormBorderStyle.Sizable;
			}
		}
		/// <summary>
		/// KeyValue for letters is the uppercase code, so 32 is added when Shift is up, e.g. A 65
		/// becomes 'a' 97. Escape and F1 still forward the key after acting.
		/// </summary>
		private void onkeydown(object obj, KeyEventArgs args) {
			int kv = args.KeyValue;
			if (!args.Shift && (int)Keys.A <= args.KeyValue && args.KeyValue <= (int)Keys.Z)
				kv+=32;
			if (args.KeyCode==Keys.Escape) {
				Quit=true;
			}
			if (args.KeyCode==Keys.F1) {
				toggleFullscreen();
			}
				KeyBoard.KeyPressed((char)kv);
		}

		/// <summary>
		/// Copies the control size into the fields, so ResizeEvent handlers are not raised.
		/// </summary>
		private void onresize(object obj, EventArgs args) {
			height=glc.Height;
			width=glc.Width;
			Resize();
		}
		/// <summary>
		/// Releases send a positive 1/2/4 mask for left, middle or right.
		/// </summary>
		private void onmouseup(object obj, MouseEventArgs args) {
			int c = 0;
			if (args.Button==MouseButtons.Left) c=1;
			if (args.Button==MouseButtons.Middle) c|=2;
			if (args.Button==MouseButtons.Right) c|=4;
			Mouse.MouseButtonEvent(this,new Mouse.MouseButtonEventArgs(c));
		}
		private void onmousedown(object obj, MouseEventArgs args) {
			int c = 0;
			if (args.Button==MouseButtons.Left) c=1;
			if (args.Button==MouseButtons.Middle) c|=2;
			if (args.Button==MouseButtons.Right) c|=4;
			// pressed buttons are negative, as VideoSdl's -1 for a press and +1 for a release
			Mouse.MouseButtonEvent(this,new Mouse.MouseButtonEventArgs(-c));
		}
		private void onmousemove(object obj, MouseEventArgs args) {
			// lastx and lasty start at 0, so the first move's delta is measured from (0, 0).
			Mouse.MouseMovementEventArgs a = new Mouse.MouseMovementEventArgs(args.X,Height-args.Y,args.X-lastx,lasty-args.Y);
			Mouse.MouseMovementEvent(this,a);
			lastx=args.X;
			lasty=args.Y;
		}

		public override void Init ()  {
			Console.WriteLine("videowin32 init called");
			form.SuspendLayout();
			glc.Location = new System.Drawing.Point(0, 0);
			glc.Dock = System.Windows.Forms.DockStyle.Fill;
			glc.Visible = true;
			form.Controls.Add(glc);
			form.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			form.ClientSize = new System.Drawing.Size(Width, Height);
			form.Name = "Talnetec";
			form.Text = Title;
			form.ResumeLayout(false);
			glc.KeyDown+= 
				new KeyEventHandler (onkeydown);
			glc.MouseUp +=
				new MouseEventHandler (onmouseup);
			glc.MouseDown +=
				new MouseEventHandler (onmousedown);
			glc.MouseMove +=
				new MouseEventHandler (onmousemove);
			form.Resize +=
				new EventHandler (onresize);
			glc.InitializeContexts();
			base.Init();
			
			
			form.Show();
			Resize();

			setFullscreen();
		}

		protected override void setTitle(string title) {
			form.Text=title;
		}

		public override void Resize ()  {
			base.Resize();
		}

		public override void Display () {
			CheckOpenGlErrors();
			updateTimes();
			if (showFpsGraph) drawGraph();

			form.Invalidate(true);
			Application.DoEvents();
			if (!form.Created) {
				Quit = true;
			}

		}
	}
}
