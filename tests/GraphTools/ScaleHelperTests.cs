using System.Linq;
using System.Threading;
using GraphTools;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ticks of a logarithmic scale, as the rulers draw them.
    /// </summary>
    public class ScaleHelperTests
    {
        [Fact]
        public void LogarithmicTicksStartAboveTheLowerBound()
        {
            // Below 1 the first decade starts under the bound: 0.05 to 10 ticks at 0.06 to 0.09 first.
            Assert.Equal(new[] { 0.06, 0.07, 0.08, 0.09, 0.1 }, ScaleHelper.DoubleLogarithmicScale(0.05, 10).Take(5).Select(t => System.Math.Round(t.TickValue, 6)));

            // A lower bound of 0 has no decade to start from: no ticks, and the call returns.
            int ticks = -1;
            Thread thread = new Thread(() => ticks = ScaleHelper.DoubleLogarithmicScale(0, 100).Count) { IsBackground = true };
            thread.Start();
            Assert.True(thread.Join(10000));
            Assert.Equal(0, ticks);
        }
    }
}
