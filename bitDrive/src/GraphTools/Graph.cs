/*
 * Hosts a chart made of named template parts: plots on a canvas, grid layers in a grid, and
 * horizontal or vertical scales in four side panels. The constructor loads the style from
 * Graph/Graph.xaml in the assembly that contains this class, and OnApplyTemplate then resolves the
 * parts. The add, remove and clear methods only reach a panel after the template has been applied.
 * Canvas resizes are pushed into every plot, and IsRedrawEnabled can defer the redraws.
 * Left-button drags anywhere on the control become canvas-relative fractions, broadcast through
 * two events to which each added scale is subscribed.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GraphTools
{
   public class Graph : Control
   {
      // Contenitore a sx
      private StackPanel PART_LeftPanel;
      // Contenitore a dx
      private StackPanel PART_RightPanel;
      // Contenitore di sopra
      private StackPanel PART_TopPanel;
      // Contenitore di sotto
      private StackPanel PART_BottomPanel;
      /// <summary>
      /// These stay null until OnApplyTemplate runs. The canvas holds Plot children sized to it,
      /// and the grid holds GraphGrid layers.
      /// </summary>
      private Canvas PART_PlotCanvas;
      private Grid PART_GridCanvas;

      /// <summary>
      /// Raised on each mouse move while the left button is held. X runs from 0 at the canvas's
      /// left edge to 1 at its right, and Y from 0 at the bottom to 1 at the top. Values fall
      /// outside 0..1 when the pointer is over the side panels rather than the canvas.
      /// </summary>
      public delegate void CursorPositionEventHandler(object sender, Point point);
      public event CursorPositionEventHandler CursorPosition;
      /// <summary>
      /// Raised with true and the starting fraction when a drag begins or re-enters the control.
      /// Raised with false and a default (0,0) point when the button is released or the pointer
      /// leaves while pressed.
      /// </summary>
      public delegate void CursorPositionEnableEventHandler(object sender, bool enable, Point point);
      public event CursorPositionEnableEventHandler CursorPositionEnable;

      /// <summary>
      /// While false, resizes still update each plot's size but skip invalidation. Only a switch
      /// from false to true invalidates every Plot once, catching up the skipped redraws. That
      /// switch reads the canvas directly, so the template must already be applied.
      /// </summary>
      public bool IsRedrawEnabled
            {
         get { return isRedrawEnabled; }
         set
         {
            if (isRedrawEnabled == false)
            {
               if (value == true)
               {
                  foreach (Plot plot in PART_PlotCanvas.Children.OfType<Plot>())
                  {
                     plot.InvalidateVisual();
                  }
               }

            }
            isRedrawEnabled = value;
         }
      }
      private bool isRedrawEnabled = true;

      /// <summary>
      /// Points default style lookup at Graph's own key; the instance constructor then assigns an
      /// explicit style on top of it.
      /// </summary>
      static Graph()
      {
         DefaultStyleKeyProperty.OverrideMetadata(typeof(Graph),
             new FrameworkPropertyMetadata(typeof(Graph)));
      }

      public Graph()
      {
         // Builds a relative pack URI to Graph/Graph.xaml inside the assembly holding this class.
         var assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName()?.ToString();
         var uri = new Uri("/" + assemblyName + ";component/Graph/Graph.xaml", UriKind.Relative);
         ResourceDictionary resourceDictionary = new ResourceDictionary()
         {
            Source = uri
         };
         // Merging the dictionary into the control's resources lets resources it references
         // resolve; its GraphStyle entry then becomes this control's style.
         Resources.MergedDictionaries.Add(resourceDictionary);
         Style = (Style)resourceDictionary["GraphStyle"];
      }

      /// <summary>
      /// PART_PlotCanvas must exist, because its SizeChanged handler is attached without a null
      /// check. Any other missing part leaves its field null, and the matching methods then do
      /// nothing to that panel.
      /// </summary>
      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();
         PART_LeftPanel = GetPart<StackPanel>(nameof(PART_LeftPanel));
         PART_RightPanel = GetPart<StackPanel>(nameof(PART_RightPanel));
         PART_TopPanel = GetPart<StackPanel>(nameof(PART_TopPanel));
         PART_BottomPanel = GetPart<StackPanel>(nameof(PART_BottomPanel));

         PART_PlotCanvas = GetPart<Canvas>(nameof(PART_PlotCanvas));
         PART_GridCanvas = GetPart<Grid>(nameof(PART_GridCanvas));

         PART_PlotCanvas.SizeChanged += PART_PlotCanvas_SizeChanged;
      }
      protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         base.OnPreviewMouseLeftButtonDown(e);
         // Mouse.OverrideCursor is application-wide, so button-up and leaving with the button held
         // both clear it.
         Mouse.OverrideCursor = Cursors.Cross;

         // Y is flipped so 0 is the bottom: on a 400x200 canvas, a press at (100, 50) gives (0.25,
         // 0.75). A canvas with zero width or height yields infinite or NaN values.
         Point p = e.GetPosition(PART_PlotCanvas);
         p.X = p.X / PART_PlotCanvas.ActualWidth;
         p.Y = 1.0 - (p.Y / PART_PlotCanvas.ActualHeight);

         CursorPositionEnable?.Invoke(this, true, p);
      }

      protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
      {
         base.OnPreviewMouseLeftButtonUp(e);
         Mouse.OverrideCursor = null;

         CursorPositionEnable?.Invoke(this, false, new Point());
      }

      /// <summary>
      /// Leaving with the button still pressed ends the cursor display just as a release does;
      /// leaving without a press raises nothing.
      /// </summary>
      protected override void OnMouseLeave(MouseEventArgs e)
      {
         base.OnMouseLeave(e);
         if (e.LeftButton == MouseButtonState.Pressed)
         {
            Mouse.OverrideCursor = null;

            CursorPositionEnable?.Invoke(this, false, new Point());
         }
      }

      /// <summary>
      /// Re-entering with the button held restarts the display at the entry point, using the same
      /// normalization as a press.
      /// </summary>
      protected override void OnMouseEnter(MouseEventArgs e)
      {
         base.OnMouseEnter(e);
         if (e.LeftButton == MouseButtonState.Pressed)
         {
            Mouse.OverrideCursor = Cursors.Cross;

            Point p = e.GetPosition(PART_PlotCanvas);
            p.X = p.X / PART_PlotCanvas.ActualWidth;
            p.Y = 1.0 - (p.Y / PART_PlotCanvas.ActualHeight);

            CursorPositionEnable?.Invoke(this, true, p);
         }
      }
      /// <summary>
      /// Only drags report positions; plain hover moves raise no event.
      /// </summary>
      protected override void OnPreviewMouseMove(MouseEventArgs e)
      {
         base.OnPreviewMouseMove(e);
         if (e.LeftButton == MouseButtonState.Pressed)
         {
            Point p = e.GetPosition(PART_PlotCanvas);
            p.X = p.X / PART_PlotCanvas.ActualWidth;
            p.Y = 1.0 - (p.Y / PART_PlotCanvas.ActualHeight);

            CursorPosition?.Invoke(this, p);
         }
      }
      /// <summary>
      /// Keeps every plot's size equal to the canvas size. While IsRedrawEnabled is false the
      /// redraw waits until the property is set back to true.
      /// </summary>
      private void PART_PlotCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         foreach (Plot plot in PART_PlotCanvas.Children.OfType<Plot>())
         {
            plot.PlotWidth = e.NewSize.Width;
            plot.PlotHeight = e.NewSize.Height;
            if (IsRedrawEnabled)
            {
               plot.InvalidateVisual();
            }
         }
      }

      /// <summary>
      /// Direct cast: a name absent from the template yields null for these reference types, while
      /// a part of another type throws InvalidCastException.
      /// </summary>
      private T GetPart<T>(string name)
      {
         return (T)Template.FindName(name, this);
      }

      protected StackPanel LeftPanel => PART_LeftPanel;
      protected StackPanel RightPanel => PART_RightPanel;
      protected StackPanel TopPanel => PART_TopPanel;
      protected StackPanel BottomPanel => PART_BottomPanel;
      protected Canvas PlotCanvas => PART_PlotCanvas;
      protected Grid GridCanvas => PART_GridCanvas;

      /// <summary>
      /// Every add, remove and clear method returns 0 on success and -1 when an exception was
      /// caught. A null panel or null argument is not an error and still returns 0.
      /// </summary>
      public int AddPlot(Plot plot)
      {
         try
         {
            if (this.PlotCanvas != null && plot != null)
            {
               // ActualWidth and ActualHeight are 0 before the first layout pass; later sizes
               // arrive through PART_PlotCanvas_SizeChanged.
               plot.PlotWidth = this.PlotCanvas.ActualWidth;
               plot.PlotHeight = this.PlotCanvas.ActualHeight;
               this.PlotCanvas.Children.Add(plot);
            }

         }
         catch
         {
            return -1;
         }
         return 0;
      }

      public int RemovePlot(Plot plot)
      {
         try
         {
            this.PlotCanvas?.Children.Remove(plot);

         }
         catch
         {
            return -1;
         }
         return 0;
      }
      public int ClearPlots()
      {
         try
         {
            this.PlotCanvas?.Children.Clear();
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      /// <summary>
      /// Grids are added as overlapping layers of the grid part; no size is pushed into them.
      /// </summary>
      public int AddGrid(GraphGrid grid)
      {
         try
         {
            this.GridCanvas?.Children.Add(grid);

         }
         catch
         {
            return -1;
         }
         return 0;
      }
      public int RemoveGrid(GraphGrid grid)
      {
         try
         {
            this.GridCanvas?.Children.Remove(grid);

         }
         catch
         {
            return -1;
         }
         return 0;
      }
      public int ClearGrids()
      {
         try
         {
            this.GridCanvas?.Children.Clear();
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      /// <summary>
      /// The scale is subscribed to both cursor events even when the bottom panel is missing. The
      /// matching remove or clear call is then the only way to unsubscribe it.
      /// </summary>
      public int AddBottomScaleHorizontal(ScaleHorizontal scale)
      {
         try
         {

            scale.DockTop = false;
            this.CursorPosition += scale.OnCursorPositionEvent;
            this.CursorPositionEnable += scale.OnCursorPositionEnableEvent;
            BottomPanel?.Children.Add(scale);
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      public int AddTopScaleHorizontal(ScaleHorizontal scale)
      {
         try
         {

            scale.DockTop = true;
            this.CursorPosition += scale.OnCursorPositionEvent;
            this.CursorPositionEnable += scale.OnCursorPositionEnableEvent;
            this.TopPanel?.Children.Add(scale);
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      /// <summary>
      /// Each -= removes one matching handler, so a scale added twice stays subscribed once after a
      /// single removal.
      /// </summary>
      public int RemoveTopScaleHorizontal(ScaleHorizontal scale)
      {
         try
         {
            this.CursorPosition -= scale.OnCursorPositionEvent;
            this.CursorPositionEnable -= scale.OnCursorPositionEnableEvent;
            this.TopPanel?.Children.Remove(scale);
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      public int RemoveBottomScaleHorizontal(ScaleHorizontal scale)
      {
         try
         {
            this.CursorPosition -= scale.OnCursorPositionEvent;
            this.CursorPositionEnable -= scale.OnCursorPositionEnableEvent;
            BottomPanel?.Children.Remove(scale);
         }
         catch
         {
            return -1;
         }
         return 0;
      }


      /// <summary>
      /// Unsubscribes every child before clearing. Each child is cast to ScaleHorizontal, so any
      /// other element throws. The method then returns -1 with the panel uncleared and only the
      /// scales visited so far detached.
      /// </summary>
      public int ClearTopScalesHorizontal()
      {
         try
         {
            if (this.TopPanel != null)
               foreach (ScaleHorizontal scale in this.TopPanel.Children)
               {
                  this.CursorPosition -= scale.OnCursorPositionEvent;
                  this.CursorPositionEnable -= scale.OnCursorPositionEnableEvent;
               }
            this.TopPanel?.Children.Clear();
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      /// <summary>
      /// Same unsubscribe-then-clear sequence as ClearTopScalesHorizontal, for the bottom panel.
      /// </summary>
      public int ClearBottomScalesHorizontal()
      {
         try
         {
            if (this.BottomPanel != null)
               foreach (ScaleHorizontal scale in this.BottomPanel?.Children)
               {
                  this.CursorPosition -= scale.OnCursorPositionEvent;
                  this.CursorPositionEnable -= scale.OnCursorPositionEnableEvent;
               }
            BottomPanel?.Children.Clear();
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      /// <summary>
      /// Left scales get DockRight false and right scales DockRight true; both receive the cursor
      /// events like the horizontal scales.
      /// </summary>
      public int AddLeftScaleVertical(ScaleVertical scale)
      {
         try
         {
            scale.DockRight = false;
            this.CursorPosition += scale.OnCursorPositionEvent;
            this.CursorPositionEnable += scale.OnCursorPositionEnableEvent;
            this.LeftPanel?.Children.Add(scale);
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      public int AddRightScaleVertical(ScaleVertical scale)
      {
         try
         {

            scale.DockRight = true;
            this.CursorPosition += scale.OnCursorPositionEvent;
            this.CursorPositionEnable += scale.OnCursorPositionEnableEvent;
            this.RightPanel?.Children.Add(scale);
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      public int RemoveLeftScaleVertical(ScaleVertical scale)
      {
         try
         {

            this.CursorPosition -= scale.OnCursorPositionEvent;
            this.CursorPositionEnable -= scale.OnCursorPositionEnableEvent;
            this.LeftPanel?.Children.Remove(scale);
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      public int RemoveRightScaleVertical(ScaleVertical scale)
      {
         try
         {
            this.CursorPosition -= scale.OnCursorPositionEvent;
            this.CursorPositionEnable -= scale.OnCursorPositionEnableEvent;
            this.RightPanel?.Children.Remove(scale);
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      /// <summary>
      /// Same cast-based unsubscribe-then-clear as ClearTopScalesHorizontal, with ScaleVertical
      /// children.
      /// </summary>
      public int ClearLeftScalesVertical()
      {
         try
         {
            if (this.LeftPanel != null)
               foreach (ScaleVertical scale in this.LeftPanel?.Children)
               {
                  this.CursorPosition -= scale.OnCursorPositionEvent;
                  this.CursorPositionEnable -= scale.OnCursorPositionEnableEvent;
               }
            this.LeftPanel?.Children.Clear();
         }
         catch
         {
            return -1;
         }
         return 0;
      }

      public int ClearRightScalesVertical()
      {
         try
         {
            if (this.RightPanel != null)
               foreach (ScaleVertical scale in this.RightPanel?.Children)
               {
                  this.CursorPosition -= scale.OnCursorPositionEvent;
                  this.CursorPositionEnable -= scale.OnCursorPositionEnableEvent;
               }
            this.RightPanel?.Children.Clear();
         }
         catch
         {
            return -1;
         }
         return 0;
      }
   }
}
