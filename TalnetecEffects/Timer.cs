/*
 * Writes the seconds elapsed since this instance was created into the passed table under "timer".
 */
using System;
using System.Diagnostics;
using System.Collections;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class Timer : Talnetec.Glue.Effect
	{
		private DateTime time = DateTime.Now;

		public Timer()
		{
			Debug.WriteLine("init of timer called");
		}
		~Timer()
		{
			Debug.WriteLine("deinit called of Timer");
		}

		public Hashtable Draw(Hashtable parameters)
		{
			// Ticks are 100-nanosecond units, so 25,000,000 ticks times 1e-07 gives 2.5 seconds.
			parameters["timer"] = (DateTime.Now.Ticks - time.Ticks) * 1e-07;

			return (parameters);
		}
	}
}
