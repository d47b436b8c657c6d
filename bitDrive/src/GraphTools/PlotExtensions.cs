/*
 * Loads x/y points from a text file into plot.DataCollection. Lines starting with "*" are skipped,
 * and the other lines must split into exactly two tokens on spaces, commas or semicolons. The
 * tokens are parsed with the invariant culture. Returns 0 on success, -2 for a line without two
 * tokens and -1 for any exception.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.ObjectModel;
using System.Globalization;

namespace GraphTools
{
    public static class PlotExtensions
    {
        public static int LoadPlotDataFromFile(this Plot plot, string fileName)
        {
            try
            {
                ObservableCollection<System.Windows.Point> dataCollectionTemp = new ObservableCollection<System.Windows.Point>();
                System.Windows.Point tempPoint;
                foreach (string line in File.ReadLines(fileName))
                {
                    string trimmedLine = line.Trim();
                    // A blank line trims to "", is not skipped here, splits into zero tokens and
                    // makes the load fail with -2.
                    if (!trimmedLine.StartsWith("*"))
                    {
                        string[] tokens = trimmedLine.Split(new string[] { " ", ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length == 2)
                        {
                            double x = double.Parse(tokens[0], CultureInfo.InvariantCulture);
                            double y = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            tempPoint = new System.Windows.Point(x, y);
                            dataCollectionTemp.Add(tempPoint);
                        }
                        else
                        {
                            // Returning here leaves the plot's existing data untouched, because
                            // points are only moved into it after the whole file parses.
                            return -2;
                        }
                    }
                }
                // move all the data at the end, if everything is OK
                plot.DataCollection.Clear();
                foreach (Point point in dataCollectionTemp)
                {
                    plot.DataCollection.Add(point);
                }

            }
            catch
            {
                return -1;
            }

            return 0;
        }
    }
}
