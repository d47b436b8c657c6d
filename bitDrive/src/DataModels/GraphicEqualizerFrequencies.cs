using System;

namespace DataModels
{
    /// <summary>
    /// Расчет частот и добротностей секций графического эквалайзера
    /// с логарифмически равномерным разбиением диапазона.
    /// </summary>
    public static class GraphicEqualizerFrequencies
    {
        /// <summary>
        /// Центральные частоты секций: диапазон [Fmin, Fmax] делится на Nsections равных в логарифмическом масштабе
        /// участков, центр каждого участка берется как среднее арифметическое его границ, округленное до целого.
        /// </summary>
        /// <param name="Fmin">Нижняя граница диапазона</param>
        /// <param name="Fmax">Верхняя граница диапазона</param>
        /// <param name="Nsections">Количество секций (длина массива)</param>
        /// <returns>Центральные частоты как массив</returns>
        public static float[] CentralFrequencies(double Fmin, double Fmax, int Nsections)
        {
            float[] outdata = new float[Nsections];
            double integrandStart,integrandEnd;

            // Example: Fmin 20, Fmax 20000 and Nsections 3 give a step of one decade. The bands
            // are 20–200, 200–2000 and 2000–20000, with centres 110, 1100 and 11000. Nsections 0
            // returns an empty array.
            double step = (Math.Log10(Fmax) - Math.Log10(Fmin)) / Nsections;

            for (int i = 0; i < Nsections; i++)
            {
                integrandStart = Fmin * Math.Pow(10, step * i);
                integrandEnd = Fmin * Math.Pow(10, step * (i + 1));

                outdata[i] = (float)Math.Round((integrandEnd + integrandStart) / 2.0,0);
            }

            return outdata;
        }
        /// <summary>
        /// Коэффициенты Q: отношение центральной частоты секции к ширине ее полосы, округленное до двух знаков.
        /// </summary>
        /// <param name="Fmin">Нижняя граница диапазона</param>
        /// <param name="Fmax">Верхняя граница диапазона</param>
        /// <param name="Nsections">Количество секций (длина массива)</param>
        /// <returns> Коэффициенты Q как массив</returns>
        public static float[] FormFactor(double Fmin, double Fmax, int Nsections)
        {
            float[] outdata = new float[Nsections];
            double integrandStart, integrandEnd;

            double step = (Math.Log10(Fmax) - Math.Log10(Fmin)) / Nsections;

            for (int i = 0; i < Nsections; i++)
            {
                integrandStart = Fmin * Math.Pow(10, step * i);
                integrandEnd = Fmin * Math.Pow(10, step * (i + 1));

                // Every band has the same end/start ratio, so all Q values come out equal. For the
                // bands above this is 110 / 180, which rounds to 0.61.
                outdata[i] = (float)Math.Round((integrandEnd + integrandStart) / 2.0 / (integrandEnd - integrandStart),2);
            }

            return outdata;
        }
    }
}
