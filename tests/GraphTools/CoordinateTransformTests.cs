using System.Windows;
using GraphTools;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The mapping every plot draws with: its DataView onto the plot canvas (0, 0, PlotWidth,
    /// PlotHeight), origin at the left bottom, in the plot's ScaleMode.
    /// </summary>
    public class CoordinateTransformTests
    {
        private static readonly Rect Canvas = new Rect(0, 0, 600, 400);

        // The modes are given as numbers: under Mono, xunit drops a theory whose data is an enum of the program.
        [Theory]
        [InlineData((int)ScaleModes.Linear, 10010, 0, 300, 200)]
        [InlineData((int)ScaleModes.LogX, 200, 0, 200, 200)]
        [InlineData((int)ScaleModes.LogY, 10010, 1, 300, 200)]
        [InlineData((int)ScaleModes.LogXY, 2000, 1, 400, 200)]
        public void DataViewFillsTheCanvasInEachScaleMode(int scaleMode, double x, double y, double screenX, double screenY)
        {
            ScaleModes mode = (ScaleModes)scaleMode;
            // 20..20000 Hz across, -100..100 (or 0.01..100 in log Y) up, as the graphs set their views.
            DataRect view = (mode == ScaleModes.LogY || mode == ScaleModes.LogXY)
                ? new DataRect(20, 0.01, 19980, 99.99)
                : new DataRect(20, -100, 19980, 200);
            CoordinateTransform transform = CoordinateTransform.FromRects(view, Canvas, mode);

            // The view's left bottom corner is the canvas's left bottom, its right top the canvas's right top.
            AssertPoint(new Point(0, 400), transform.DataToScreen(new Point(view.XMin, view.YMin)));
            AssertPoint(new Point(600, 0), transform.DataToScreen(new Point(view.XMax, view.YMax)));

            Point screen = transform.DataToScreen(new Point(x, y));
            AssertPoint(new Point(screenX, screenY), screen);
            AssertPoint(new Point(x, y), transform.ScreenToData(screen));
        }

        [Fact]
        public void ScaleModeSetAfterBuildingMapsInTheNewMode()
        {
            CoordinateTransform transform = CoordinateTransform.FromRects(new DataRect(20, -100, 19980, 200), Canvas, ScaleModes.LogX);

            transform.ScaleMode = ScaleModes.Linear;

            AssertPoint(new Point(300, 200), transform.DataToScreen(new Point(10010, 0)));
        }

        [Fact]
        public void LogModeCannotPlaceZeroOrNegativeValues()
        {
            CoordinateTransform transform = CoordinateTransform.FromRects(new DataRect(20, -24, 19980, 48), Canvas, ScaleModes.LogX);

            Point screen = transform.DataToScreen(new Point(0, 0));
            Assert.True(double.IsNegativeInfinity(screen.X));
            Assert.True(double.IsNaN(transform.DataToScreen(new Point(-10, 0)).X));
        }

        private static void AssertPoint(Point expected, Point actual)
        {
            Assert.Equal(expected.X, actual.X, 6);
            Assert.Equal(expected.Y, actual.Y, 6);
        }
    }
}
