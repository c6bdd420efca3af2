/*
 * Loads effect classes from assemblies by reflection, creates effects by type name, and renders
 * one frame per Draw(TimeSpan) call. A frame first updates the fps shown in the window title. It
 * then sorts the visible effects into groups that share a render-target texture and a group drawn
 * straight to the screen. The texture groups are drawn first, either through framebuffer objects
 * or, with useFBO off, by copying the framebuffer into each texture. The screen is then cleared
 * and the screen group is drawn. Each effect is given a "timer" parameter from Core.Music.Pos, so
 * Core.Music must exist before the first frame.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Talnetec.Glue;
using Talnetec.Glue.Logging;
using Console = Talnetec.Glue.Logging.Console;

namespace Talnetec.Main
{
	public sealed class EffectManager
	{
		private Console console;
		/// <summary>
		/// Start of the current ten-frame window used for the fps figure.
		/// </summary>
		private DateTime prevTime = DateTime.Now;
		private long frameCounter;
		private	int fps;

		private bool useFBO = true;

		/// <summary>Dict of all Effects</summary>
		public List<Effect> Effects;
		Dictionary<string, Type> effect_types;

		public EffectManager(){
			console = new Console("effectmanager");
			Effects = new List<Effect>();
			effect_types = new Dictionary<string, Type>();
		}

		object Draw(Effect effect){
			if(effect == null) return null;
			// Progress through the effect's lifetime, from 0 at Start to 1 at Stop: Start 10 s,
			// Stop 20 s and Pos 15 s give 50 / 100 ticks, which is 0.5.
			effect.SetParam("timer", (float)(Core.Music.Pos - effect.Start).Ticks / (effect.Stop - effect.Start).Ticks);

			return effect.Draw();
		}

		/// <summary>
		/// Copies the framebuffer into the target's texture and draws that texture as a full-view
		/// quad. It copies the result again, then clears colour and depth so the screen pass starts
		/// empty.
		/// </summary>
		public void CopyToTexture(Texture target){ 
			target.Bind();
			Tao.OpenGl.Gl.glCopyTexImage2D(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0,  Tao.OpenGl.Gl.GL_RGBA, 0, 0, target.Width, target.Height, 0 );

			Tao.OpenGl.Gl.glLoadIdentity();
			Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_TEXTURE_2D);

			Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
				Tao.OpenGl.Gl.glTexCoord2d(0.0, 0.0); Tao.OpenGl.Gl.glVertex2f(-1f, 1f);
				Tao.OpenGl.Gl.glTexCoord2d(1.0, 0.0); Tao.OpenGl.Gl.glVertex2f( 1f, 1f);
				Tao.OpenGl.Gl.glTexCoord2d(1.0, 1.0); Tao.OpenGl.Gl.glVertex2f( 1f,-1f);
				Tao.OpenGl.Gl.glTexCoord2d(0.0, 1.0); Tao.OpenGl.Gl.glVertex2f(-1f,-1f);
			Tao.OpenGl.Gl.glEnd();

			Tao.OpenGl.Gl.glFlush();
			Tao.OpenGl.Gl.glCopyTexImage2D(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0,  Tao.OpenGl.Gl.GL_RGBA, 0, 0, target.Width, target.Height, 0 );

			Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);
			Tao.OpenGl.Gl.glFlush();
		}

		public void Draw(TimeSpan time){
			// update framecounter
			if (frameCounter%10 == 0)
			{
				// Average seconds per frame over the last ten frames, inverted: ten frames in 0.5
				// s give 0.05 s, which is 20 fps. On the first call the window runs from
				// construction.
				fps = (int)(1 / ((DateTime.Now - prevTime).TotalSeconds/10));
				prevTime = DateTime.Now;
			}
			frameCounter++;

			Core.Video.Title = time.ToString()+"  "+fps;

			Dictionary<Texture, List<Effect>> targets = new Dictionary<Texture, List<Effect>>();
			List<Effect> screenEffects = new List<Effect>();
			// figure out wich effects are visable etc..
			foreach(Effect e in Effects){
				if(e.Visable(time)){
					if(e.RenderTarget != null){
						// Grouping by texture lets each target be cleared once, with all its
						// effects drawn over each other in list order.
						if(!targets.ContainsKey(e.RenderTarget))
							targets[e.RenderTarget] = new List<Effect>();
						targets[e.RenderTarget].Add(e);
					}
					else {
						screenEffects.Add(e);
					}
				}
			}

			// first, draw effects to render targets
			foreach(Texture target in targets.Keys){
				if(useFBO) {
					target.InitAsTarget();
					target.BindFBO();
				}
				
				Tao.OpenGl.Gl.glViewport(0, 0, target.Width, target.Height);
				Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);
				foreach(Effect e in targets[target]){
					// Saving and restoring all GL attributes keeps state set by one effect from
					// leaking into the next.
					Tao.OpenGl.Gl.glPushAttrib(Tao.OpenGl.Gl.GL_ALL_ATTRIB_BITS);
					Draw(e);
					Tao.OpenGl.Gl.glPopAttrib();
				}
				// Without an FBO the effects drew into the normal framebuffer, so their image is
				// copied into the texture here.
				if(!useFBO) CopyToTexture(target);

			}
			// Copy it to our stuffs
			if(useFBO) Texture.UnBindFBO();

			// now draw all effects to screen
			Tao.OpenGl.Gl.glViewport(0, 0, Core.Video.Width, Core.Video.Height);
			Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);
			foreach(Effect e in screenEffects){
				Tao.OpenGl.Gl.glPushAttrib(Tao.OpenGl.Gl.GL_ALL_ATTRIB_BITS);
				Draw(e);
				Tao.OpenGl.Gl.glPopAttrib();
			}
		}

		public Effect CreateEffect(string name){
			console.Write("creating effect object : "+name);

			// Debug.Assert runs only in debug builds; otherwise an unknown name throws
			// KeyNotFoundException from the dictionary indexer.
			System.Diagnostics.Debug.Assert(effect_types.ContainsKey(name), "unknown effect: "+name);
			return (Effect)Activator.CreateInstance(effect_types[name]);
		}

		public void LoadAllModules(string directory){
			string[] files = System.IO.Directory.GetFiles(directory, "*.dll");

			console.WriteLine("reading files from "+directory);
			foreach(string file in files){
				LoadModule(file);
			}
		}

		public void LoadModule(string filename){
			Assembly ass;
			try {
				ass = Assembly.LoadFrom(filename);
			}
			catch(Exception e){
				console.WriteLine("dll not found : "+filename);
				// Logs the path and rethrows, so LoadAllModules stops at the first assembly that
				// can't be loaded.
				throw e;
			}
			console.Write("loading effect assembly: "+ass);

			Type[] types = ass.GetTypes();

			foreach(Type t in types) {
				if(t.IsSubclassOf(typeof(Effect))){
					console.WriteLine("adding type effect: "+t);
					// Keyed by short type name, so a same-named effect class in a later assembly
					// replaces the earlier one.
					effect_types[t.Name] = t;
				}
			}
		}
	}
}
