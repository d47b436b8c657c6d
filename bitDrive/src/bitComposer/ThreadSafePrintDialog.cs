using System.Windows;
using System.Windows.Controls;

namespace bitComposer
{
    /// <summary>
    /// WPF's print dialog, shown on the thread of the window that owns it, so a caller on any
    /// thread can open it.
    /// </summary>
    public class ThreadSafePrintDialog : PrintDialog
    {
        public bool? ShowDialog(Window owner)
        {
            return owner.Dispatcher.Invoke(() => ShowDialog());
        }
    }
}
