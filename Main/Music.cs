/*
 * Plays the soundtrack through SDL_mixer and keeps its own clock. Pos is wall-clock time since
 * Play, shifted by Seek, not a position read from the mixer. The constructor hooks the finished
 * callback, opens audio and loads synchronizer.xml from DataDir, so it must run after the command
 * line sets DataDir. UpdateSamples passes Pos to the synchronizer, which fills
 * Parser.EventChannels for expressions.
 */
using System;
using System.Collections;

using Tao.OpenGl;
using Tao.Sdl;
using Talnetec.Glue;

namespace Talnetec.Main
{
	public class Music
	{
		public Hashtable Samples;
		private IntPtr musicPtr = new IntPtr();
		Synchronizer synchronizer;
		DateTime start;

		public bool FinishedPlaying;
		/// <summary>
		/// Held in a field so the delegate isn't garbage-collected while native code still holds
		/// the callback.
		/// </summary>
		SdlMixer.MusicFinishedDelegate musicStopped;
		private void musicHasStopped(){
			FinishedPlaying = true;
		}

		public Music()
		{
			musicStopped = new SdlMixer.MusicFinishedDelegate(musicHasStopped);
			SdlMixer.Mix_HookMusicFinished(musicStopped);
			FinishedPlaying = false;

			Sdl.SDL_Init(Sdl.SDL_INIT_AUDIO);
			int result = SdlMixer.Mix_OpenAudio(44100, unchecked((short)SdlMixer.MIX_DEFAULT_FORMAT), 2, 4096);
			if(result == -1)
				throw new Exception("error initing sound stuff");

			synchronizer = new Synchronizer();
			Samples = Parser.EventChannels;
			Samples[0] = 2.0f;
			synchronizer.Load(Configuration.DataDir+"/synchronizer.xml");
			synchronizer.Samples = Parser.EventChannels;
		}

		public void UpdateSamples(){
			synchronizer.SetTime((float)Pos.TotalSeconds);
		}

		public void Seek(float seconds){
			SdlMixer.Mix_RewindMusic();
			// Adding to start lowers Pos: at 30 s, Seek(10) gives 20 s and Seek(-10) gives 40 s. A
			// result below zero restarts at 0.
			start += TimeSpan.FromSeconds(seconds);
			if(Pos < TimeSpan.FromSeconds(0.0))
			 	start = DateTime.Now;
			SdlMixer.Mix_SetMusicPosition(Pos.TotalSeconds);
		}

		public TimeSpan Pos {
			get {
				return (DateTime.Now - start);
			}
		}

		public void Play(string fileName)
		{
			musicPtr = SdlMixer.Mix_LoadMUS(fileName);

			start = DateTime.Now;

			int result = SdlMixer.Mix_PlayMusic(musicPtr, 0);
			SdlMixer.Mix_VolumeMusic(Configuration.Volume);
			if(result == -1){
				throw new Exception("error loading music");
			}
			UpdateSamples();
		}

		public void Stop()
		{
			// unhook..
			SdlMixer.Mix_HookMusicFinished(null);

			SdlMixer.Mix_HaltMusic();
			SdlMixer.Mix_FreeMusic(musicPtr);
			// ends SDL's audio thread, which mono otherwise waits for at exit once the hook ran on it
			SdlMixer.Mix_CloseAudio();
		}
	}
}
