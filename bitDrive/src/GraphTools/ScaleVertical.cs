/*
 * Abstract base for vertical axis scales, matching the horizontal base with cursor hooks and a
 * redraw method for subclasses. Its DockRight property moves any instance between the right and
 * left ruler styles, found in the instance's own resources, then redraws.
 */
using System.Windows;
using System.Windows.Controls;

namespace GraphTools
{
    #region ScaleVertical
    public abstract class ScaleVertical : Control
    {
        public abstract void OnCursorPositionEvent(object sender, Point point);
        public abstract void OnCursorPositionEnableEvent(object sender, bool enable, Point point);
        protected abstract void DrawScale();

        #region Dock Properties

        public bool DockRight
        {
            get { return (bool)GetValue(DockRightProperty); }
            set { SetValue(DockRightProperty, value); }
        }

        public static readonly DependencyProperty DockRightProperty =
            DependencyProperty.Register("DockRight",
                typeof(bool), typeof(ScaleVertical),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnDockRightChanged)));

        private static void OnDockRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScaleVertical scale = (d as ScaleVertical);

            // Unlike DockTop, the style swap here applies to every subclass, not only to one ruler
            // type.
            if ((bool)e.NewValue == true)
                scale.Style = (Style)scale.Resources["ScaleVerticalRulerRightStyle"];
            else
                scale.Style = (Style)scale.Resources["ScaleVerticalRulerLeftStyle"];

            scale.DrawScale();
        }

        #endregion
    }
    #endregion
}
