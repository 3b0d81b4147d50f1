using System.Diagnostics;
using GalvaVo;
using Xunit;

namespace Tests
{
	public class SmartWaitTests
	{
		[Fact]
		public void WaitReturnsAtOnceWithoutSetAndWaitsOutTheRestAfterSet()
		{
			var wait = new SmartWait();
			var sw = Stopwatch.StartNew();
			wait.Wait();
			Assert.True(sw.ElapsedMilliseconds < 20);

			wait.Set(150);
			wait.Wait();
			Assert.True(sw.ElapsedMilliseconds >= 140);

			// The timer stopped: a second Wait returns at once.
			sw.Restart();
			wait.Wait();
			Assert.True(sw.ElapsedMilliseconds < 20);
		}
	}
}
