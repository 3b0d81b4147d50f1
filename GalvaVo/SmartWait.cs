/*
 * Makes sure at least a set time passes between Set and Wait. Set starts a stopwatch and stores
 * the wait in milliseconds. Wait sleeps only for the part not yet elapsed and then stops the
 * stopwatch, so a second Wait, or a Wait after Reset, returns at once.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace GalvaVo
{
	public class SmartWait
	{
		//sec 1/1000

		Stopwatch sw = new Stopwatch();
		int waitCount = 0;

		//Reset release
		public void Reset()
		{
			sw.Reset();
		}

		//Setting
		public void Set(int millisecond)
		{
			sw.Restart();
			waitCount = millisecond;
		}

		public void Wait()
		{
			if ( sw.IsRunning )
			{
				if ( sw.Elapsed.CompareTo( TimeSpan.FromMilliseconds(waitCount) ) < 0 )
				{
					// The remaining ticks are cut to whole milliseconds, e.g. Set(100) with 30.4
					// ms already gone leaves 696,000 ticks, which gives a sleep of 69 ms.
					Int64 o = (waitCount*TimeSpan.TicksPerMillisecond) - sw.Elapsed.Ticks;
					o /= TimeSpan.TicksPerMillisecond;
					Thread.Sleep( Math.Max(0, (int)o) );
				}
				sw.Reset();
			}
		}
	}
}
