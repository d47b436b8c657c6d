namespace DataModels
{
    /// <summary>
    /// Преобразования физических величин с учетом скорости звука
    /// </summary>
    public static class SoundSpeedHelper
    {
        /// <summary>
        /// Every conversion in this class uses this fixed value, so 343.8 mm of path is exactly 1
        /// ms. Example: 48 samples at 48000 Hz are 1 ms, which Samples2Mm turns into 343.8 mm. A
        /// samplingFrequency of zero gives an infinite or NaN result rather than an exception.
        /// </summary>
        public const double SOUND_SPEED = 343.8; //[м/с]

        /// <summary>
        /// [м] -> [с]
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        public static double M2Sec(double M) => M / SOUND_SPEED;

        /// <summary>
        /// [мм] -> [с]
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static double Mm2Sec(double mm) => mm / 1000 / SOUND_SPEED;

        /// <summary>
        /// [мм] -> [мсек]
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static double Mm2MSec(double mm) => mm / 1000 / SOUND_SPEED * 1000;

        /// <summary>
        /// [с] -> [м]
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double Sec2M(double sec) => sec * SOUND_SPEED;

        /// <summary>
        /// [с] -> [мм]
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double Sec2Mm(double sec) => sec * SOUND_SPEED * 1000;

        /// <summary>
        /// [мсек] -> [мм]
        /// </summary>
        /// <param name="msec"></param>
        /// <returns></returns>
        public static double MSec2Mm(double msec) => msec / 1000 * SOUND_SPEED * 1000;

        /// <summary>
        /// [отсчеты_д_и_п] -> [мсек]
        /// </summary>
        /// <param name="samples"></param>
        /// <param name="samplingFrequency"></param>
        /// <returns></returns>
        public static double Samples2MSec(double samples, double samplingFrequency) => samples / samplingFrequency * 1000;

        /// <summary>
        /// [отсчеты_д_и_п] -> [мм]
        /// </summary>
        /// <param name="samples">Кол-во отсчетов</param>
        /// <param name="samplingFrequency">Частота дискретизации</param>
        /// <returns>Длина пути [мм].</returns> 
        public static double Samples2Mm(double samples, double samplingFrequency) => samples / samplingFrequency * 1000 * SOUND_SPEED;
    }
}
