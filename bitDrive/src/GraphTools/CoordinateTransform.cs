using System;
using System.Windows;

namespace GraphTools
{
    /// <summary>
    /// Convert between data and screen coordinates.
    /// </summary>
    /// <remarks>
    /// This is different from a affine transformation because of the scale mode options.
    /// ATTENTION
    /// Only valid for plots having the origin in the left bottom in plot coordinates,
    /// because there the axes are drawn (they have to be always in the first canvas quadrant).
    /// Implementation is in the idiotic "inverted coordinate system" of the Microsoft applications (having the Y coordinate at the top)
    /// </remarks>
    public sealed class CoordinateTransform
    {
        /// <summary>
        /// These ratios follow the scale mode. In log modes they count pixels per decade: XMin 20,
        /// XMax 20000 and width 600 give 3 decades, 200 pixels each.
        /// </summary>
        private double rxToScreen, ryToScreen, rxToData, ryToData;
        private ScaleModes scaleMode;
        private DataRect visibleRect;
        private Rect screenRect;

        /// <summary>
        /// Readable and writeable scale mode.
        /// </summary>
        public ScaleModes ScaleMode
        {
            get { return scaleMode; }
            // The ratios are taken from a transform built for the new mode.
            set
            {
                CoordinateTransform transform = new CoordinateTransform(visibleRect, screenRect, value);
                scaleMode = value;
                rxToScreen = transform.rxToScreen;
                ryToScreen = transform.ryToScreen;
                rxToData = transform.rxToData;
                ryToData = transform.ryToData;
            }
        }
        /// <summary>
        /// Readonly data rectangle, referred to the left bottom.
        /// </summary>
        public DataRect ViewportRect
        {
            get { return visibleRect; }
        }
        /// <summary>
        /// Readonly canvas rectangle, referred to the left bottom.
        /// </summary>
        public Rect ScreenRect
        {
            get { return screenRect; }
        }

        private CoordinateTransform(DataRect visibleRect, Rect screenRect)
        {
            this.visibleRect = visibleRect;
            this.screenRect = screenRect;
            this.scaleMode = ScaleModes.Linear;
            rxToScreen = screenRect.Width / visibleRect.Width;
            ryToScreen = screenRect.Height / visibleRect.Height;
            rxToData = visibleRect.Width / screenRect.Width;
            ryToData = visibleRect.Height / screenRect.Height;
        }
        private CoordinateTransform(DataRect visibleRect, Rect screenRect, ScaleModes scaleMode)
        {
            this.visibleRect = visibleRect; this.screenRect = screenRect; this.scaleMode = scaleMode;
            // Log modes need XMin and XMax, or YMin and YMax, above zero, otherwise Log10 yields
            // NaN or infinity. A mode outside this switch leaves all ratios at zero.
            switch (scaleMode)
            {
                case ScaleModes.Linear:
                    rxToScreen = screenRect.Width / visibleRect.Width;
                    ryToScreen = screenRect.Height / visibleRect.Height;
                    rxToData = visibleRect.Width / screenRect.Width;
                    ryToData = visibleRect.Height / screenRect.Height;
                    break;
                case ScaleModes.LogX:
                    rxToScreen = screenRect.Width / (Math.Log10(visibleRect.XMax / visibleRect.XMin));
                    ryToScreen = screenRect.Height / visibleRect.Height;
                    rxToData = (Math.Log10(visibleRect.XMax / visibleRect.XMin)) / screenRect.Width;
                    ryToData = visibleRect.Height / screenRect.Height;
                    break;
                case ScaleModes.LogY:
                    rxToScreen = screenRect.Width / visibleRect.Width;
                    ryToScreen = screenRect.Height / (Math.Log10(visibleRect.YMax / visibleRect.YMin));
                    rxToData = visibleRect.Width / screenRect.Width;
                    ryToData = (Math.Log10(visibleRect.YMax / visibleRect.YMin)) / screenRect.Height;
                    break;
                case ScaleModes.LogXY:
                    rxToScreen = screenRect.Width / (Math.Log10(visibleRect.XMax / visibleRect.XMin));
                    ryToScreen = screenRect.Height / (Math.Log10(visibleRect.YMax / visibleRect.YMin));
                    rxToData = (Math.Log10(visibleRect.XMax / visibleRect.XMin)) / screenRect.Width;
                    ryToData = (Math.Log10(visibleRect.YMax / visibleRect.YMin)) / screenRect.Height;
                    break;
            }
        }

        /// <summary>
        /// Helper function that creates the transform from the ViewportRect and the ScreenRect.
        /// </summary>
        public static CoordinateTransform FromRects(DataRect visibleRect, Rect screenRect, ScaleModes scaleMode)
        {
            return new CoordinateTransform(visibleRect, screenRect, scaleMode);
        }

        /// <summary>
        /// Y is flipped because screen Y grows downward. With Top 0, Bottom 400, YMin 0 and YMax
        /// 100, Y = 25 maps to 400 - 100 = 300. In LogX, X = 200 is one decade above 20, so it
        /// lands 200 pixels right of Left.
        /// </summary>
        public Point DataToScreen(Point dataPoint)
        {
            double x, y;
            try
            {
                switch (ScaleMode)
                {
                    case ScaleModes.Linear:
                        x = ScreenRect.Left + ((dataPoint.X - ViewportRect.XMin) * rxToScreen);
                        y = (ScreenRect.Bottom) - (ScreenRect.Top + ((dataPoint.Y - ViewportRect.YMin) * ryToScreen));
                        break;
                    case ScaleModes.LogX:
                        x = ScreenRect.Left + (Math.Log10(dataPoint.X / ViewportRect.XMin) * rxToScreen);
                        y = (ScreenRect.Bottom) - (ScreenRect.Top + ((dataPoint.Y - ViewportRect.YMin) * ryToScreen));
                        break;
                    case ScaleModes.LogY:
                        x = ScreenRect.Left + ((dataPoint.X - ViewportRect.XMin) * rxToScreen);
                        y = (ScreenRect.Bottom) - (ScreenRect.Top + (Math.Log10(dataPoint.Y / ViewportRect.YMin) * ryToScreen));
                        break;
                    case ScaleModes.LogXY:
                        x = ScreenRect.Left + (Math.Log10(dataPoint.X / ViewportRect.XMin) * rxToScreen);
                        y = (ScreenRect.Bottom) - (ScreenRect.Top + (Math.Log10(dataPoint.Y / ViewportRect.YMin) * ryToScreen));
                        break;
                    // An unknown mode throws into the catch, so the caller gets a NaN point rather
                    // than an exception.
                    default:
                        throw new Exception();
                }
            }
            catch
            {
                return new Point(Double.NaN, Double.NaN);
            }
            return new Point(x, y);

        }
        /// <summary>
        /// Inverse of DataToScreen, with the same flip. In LogX, 200 pixels right of Left times
        /// 3/600 is one decade, so X = 20 × 10 = 200.
        /// </summary>
        public Point ScreenToData(Point screenPoint)
        {
            double x, y;
            try
            {
                switch (ScaleMode)
                {
                    case ScaleModes.Linear:
                        x = ViewportRect.XMin + ((screenPoint.X - ScreenRect.Left) * rxToData);
                        y = ViewportRect.YMin + (((ScreenRect.Bottom - screenPoint.Y) - screenRect.Top) * ryToData);
                        break;
                    case ScaleModes.LogX:
                        x = ViewportRect.XMin * (Math.Pow(10, (screenPoint.X - ScreenRect.Left) * rxToData));
                        y = ViewportRect.YMin + (((ScreenRect.Bottom - screenPoint.Y) - screenRect.Top) * ryToData);
                        break;
                    case ScaleModes.LogY:
                        x = ViewportRect.XMin + ((screenPoint.X - ScreenRect.Left) * rxToData);
                        y = ViewportRect.YMin * (Math.Pow(10, (ScreenRect.Bottom - screenPoint.Y - screenRect.Top) * ryToData));
                        break;
                    case ScaleModes.LogXY:
                        x = ViewportRect.XMin * (Math.Pow(10, (screenPoint.X - ScreenRect.Left) * rxToData));
                        y = ViewportRect.YMin * (Math.Pow(10, (ScreenRect.Bottom - screenPoint.Y - screenRect.Top) * ryToData));
                        break;
                    default:
                        throw new Exception();
                }
            }
            catch
            {
                return new Point(Double.NaN, Double.NaN);
            }
            return new Point(x, y);
        }
    }
}
