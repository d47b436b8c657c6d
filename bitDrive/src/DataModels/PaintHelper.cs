using System;
using System.Windows.Media;

namespace DataModels
{
    public static class PaintHelper
    {
        /// <summary>
        /// Таблица цветов векторов.
        /// </summary>       
        public static UInt32 IndexToPaint(byte index)
        {
            switch (index)
            {
                case 0:return 0xFF000000;
                case 1:return 0xFFED3901;
                case 2:return 0xFF1B7829;
                case 3:return 0xFF1466A7;
                case 4:return 0xFFFBD54A;
                case 5:return 0xFFAE83C2;
                case 6:return 0xFFC9A299;
                case 7:return 0xFF11FFA5;
                case 8:return 0xFF6A7B0E;
                case 9:return 0xFFB37902;
                case 10:return 0xFFA2D0E3;
                case 11:return 0xFFDCB0B8;
                case 12:return 0xFFD7EEC5;
                case 13:return 0xFF32F897;
                case 14:return 0xFFF3F069;
                case 15:return 0xFF52485B;
                case 16:return 0xFFB9E3C7;
                case 17:return 0xFF533FC0;
                case 18:return 0xFF97A775;
                case 19:return 0xFF215DBB;
                case 20:return 0xFFB5026E;
                case 21:return 0xFF180F41;
                case 22:return 0xFFF99667;
                case 23:return 0xFFFBB6F3;
                case 24:return 0xFF08DACB;
                default: return 0x00FFFFFF;
            }
        }
        /// <summary>
        /// Таблица цветов маркеров датчиков частотопреобразователей.
        /// </summary>     
        public static UInt32 MonitorProbeIndexToPaint(byte index)
        {
            // Same packing as IndexToPaint. Indexes above 4 give the transparent default.
            switch (index)
            {
                case 0: return 0xFF000000;
                case 1: return 0xFFFFFF40;
                case 2: return 0xFF80FFFF;
                case 3: return 0xFFFF80FF;
                case 4: return 0xFF80FF80;
                default: return 0x00FFFFFF;
            }
        }

        /// <summary>
        /// Метод, преобразующий цвет в параметре value (тип UInt32) представления ARGB и выдающий SolidColorBrush (кисть).
        /// </summary>
        /// <param name="value">цвет в ARGB (тип UInt32)</param>
        /// <returns>кисть (SolidColorBrush)</returns>
        public static SolidColorBrush PaintToSolidBrush(this UInt32 value)
        {
            // On a little-endian host GetBytes puts blue in bytes[0] and alpha in bytes[3]. The
            // indexes used here rely on that order.
            byte[] bytes = BitConverter.GetBytes(value);
            return new SolidColorBrush(Color.FromArgb(bytes[3], bytes[2], bytes[1], bytes[0]));
        }
        /// <summary>
        /// Метод, преобразующий цвет в параметре value (тип UInt32) представления ARGB и прозрачность в параметре alpha в SolidColorBrush (кисть).
        /// </summary>
        /// <param name="value">цвет в ARGB (тип UInt32)</param>
        /// <param name="alpha">прозрачность (тип byte)</param>
        /// <returns>кисть (SolidColorBrush)</returns>
        public static SolidColorBrush PaintToSolidBrush_Alpha(UInt32 value,byte alpha)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            // The alpha byte of value is ignored and replaced by alpha.
            return new SolidColorBrush(Color.FromArgb(alpha, bytes[2], bytes[1], bytes[0]));
        }
        /// <summary>
        /// Метод, преобразующий два цвета (тип UInt32) представления ARGB в горизонтальную LinearGradientBrush с резкой границей посередине.
        /// </summary>
        /// <param name="value1">цвет левой половины в ARGB (тип UInt32)</param>
        /// <param name="value2">цвет правой половины в ARGB (тип UInt32)</param>
        /// <returns>кисть (LinearGradientBrush)</returns>
        public static LinearGradientBrush PaintMixToLinearBrush(UInt32 value1, UInt32 value2)
        {
            byte[] bytes1 = BitConverter.GetBytes(value1);
            byte[] bytes2 = BitConverter.GetBytes(value2);

            LinearGradientBrush mybrush = new LinearGradientBrush();
            mybrush.StartPoint = new System.Windows.Point(0, 0.5);
            mybrush.EndPoint = new System.Windows.Point(1, 0.5);

            // Both stops sit at offset 0.5, so nothing is blended: the left half is solid value1
            // and the right half solid value2.
            mybrush.GradientStops = new System.Windows.Media.GradientStopCollection
                 {
                     new GradientStop { Color = System.Windows.Media.Color.FromArgb(bytes1[3], bytes1[2], bytes1[1], bytes1[0]), Offset = 0.5},
                     new GradientStop { Color = System.Windows.Media.Color.FromArgb(bytes2[3], bytes2[2], bytes2[1], bytes2[0]), Offset = 0.5}
                 };
            return mybrush;
        }

        public static LinearGradientBrush PaintToLinearGradientBrush(this UInt32 value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            LinearGradientBrush mybrush = new LinearGradientBrush();
            // The alpha of value is discarded. The brush runs at 90 degrees, top to bottom, from
            // alpha 208 to alpha 32 in the same colour.
            System.Windows.Media.Color mycolor_208 = System.Windows.Media.Color.FromArgb(208, bytes[2], bytes[1], bytes[0]);
            System.Windows.Media.Color mycolor_32 = System.Windows.Media.Color.FromArgb(32, bytes[2], bytes[1], bytes[0]);
            mybrush = new LinearGradientBrush(mycolor_208, mycolor_32, 90);
            mybrush.Opacity = 1.0;
            return (mybrush);
        }
        /// <summary>
        /// Конвертация цвета из Color в UInt32.
        /// </summary>
        /// <param name="color">Цвет в Color</param>
        /// <returns>Цвет типа UInt32.</returns>
        public static uint ColorToPaint(Color color) => BitConverter.ToUInt32(new byte[] { (byte)color.B, (byte)color.G, (byte)color.R, (byte)color.A }, 0);
        /// <summary>
        /// Конвертация цвета из UInt32 в Color.
        /// </summary>
        /// <param name="paint">Цвет типа UInt32.</param>
        /// <returns>Цвет в Color</returns>
        public static Color PaintToColor(this UInt32 paint)
        {
            byte[] bytes = BitConverter.GetBytes(paint);
            return Color.FromArgb(bytes[3], bytes[2], bytes[1], bytes[0]);
        }					
    }
}
