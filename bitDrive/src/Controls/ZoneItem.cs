/*
 * Pairs a byte value with a display string, as a plain holder with a public parameterless
 * constructor.
 */
using CommandRequest;
using Culture;
using DataModels;
using System.Windows;
using System.Windows.Controls;

namespace Controls
{
    public class ZoneItem
    {
        public byte ItemValue { get; set; }
        public string ItemDisplay { get; set; }

        public ZoneItem()
        {

        }
    }
}
