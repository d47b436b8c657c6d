/*
 * Lets the user pick one of four listener positions in a vehicle by clicking template ellipses,
 * then centres a pointer on the chosen one and broadcasts the choice. Each click handler stores a
 * fixed code in ListenerPosition. SetListenerPositionPoint maps that code to its ellipse and
 * writes the pointer's canvas coordinates into ListenerPositionX and ListenerPositionY for the
 * template to bind. ListenerPositionChanged is static, so subscribers hear clicks from every
 * instance and tell them apart by sender. OnApplyTemplate must run before any click or Refresh,
 * because the mapping reads the template parts.
 */
using CommandRequest;
using Culture;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

#nullable disable
namespace Controls;

/// <summary>
/// The template must supply the four position ellipses and the pointer. OnApplyTemplate subscribes
/// to the four ellipses directly, and the position mapping reads the pointer's width.
/// </summary>
[TemplatePart(Name = "PART_LayoutGrid", Type = typeof (Grid))]
[TemplatePart(Name = "PART_ListenerArea", Type = typeof (Canvas))]
[TemplatePart(Name = "PART_ListenerPositionPointer", Type = typeof (Ellipse))]
[TemplatePart(Name = "PART_ListenerPosition_FL", Type = typeof (Ellipse))]
[TemplatePart(Name = "PART_ListenerPosition_FC", Type = typeof (Ellipse))]
[TemplatePart(Name = "PART_ListenerPosition_FR", Type = typeof (Ellipse))]
[TemplatePart(Name = "PART_ListenerPosition_CC", Type = typeof (Ellipse))]
public class SoundSystemVehicle : Control, ILanguage
{
  public static readonly DependencyProperty ModelProperty;
  public static readonly DependencyProperty ListenerPositionProperty;
  public static readonly DependencyProperty ListenerPositionXProperty;
  public static readonly DependencyProperty ListenerPositionYProperty;
  private ILanguagePack languagePack;
  private Grid PART_LayoutGrid;
  private Canvas PART_ListenerArea;
  private Ellipse PART_ListenerPositionPointer;
  private Ellipse PART_ListenerPosition_FL;
  private Ellipse PART_ListenerPosition_FC;
  private Ellipse PART_ListenerPosition_FR;
  private Ellipse PART_ListenerPosition_CC;

  public int Model
  {
    get => (int) this.GetValue(SoundSystemVehicle.ModelProperty);
    set => this.SetValue(SoundSystemVehicle.ModelProperty, (object) value);
  }

  /// <summary>
  /// Any value other than the FL, FC and FR codes maps to the CC ellipse. Setting it from outside
  /// does not move the pointer until Refresh is called.
  /// </summary>
  public uint ListenerPosition
  {
    get => (uint) this.GetValue(SoundSystemVehicle.ListenerPositionProperty);
    set => this.SetValue(SoundSystemVehicle.ListenerPositionProperty, (object) value);
  }

  /// <summary>
  /// Pointer coordinates on the listener canvas, written only by SetListenerPositionPoint.
  /// </summary>
  public double ListenerPositionX
  {
    get => (double) this.GetValue(SoundSystemVehicle.ListenerPositionXProperty);
    set => this.SetValue(SoundSystemVehicle.ListenerPositionXProperty, (object) value);
  }

  public double ListenerPositionY
  {
    get => (double) this.GetValue(SoundSystemVehicle.ListenerPositionYProperty);
    set => this.SetValue(SoundSystemVehicle.ListenerPositionYProperty, (object) value);
  }

  public ILanguagePack LanguagePack
  {
    get => this.languagePack;
    // Setting the pack calls SetStrings, which does nothing for null.
    set
    {
      this.languagePack = value;
      this.SetStrings();
    }
  }

  /// <summary>
  /// Static, so one handler list serves all instances. Handlers stay referenced by the type until
  /// they are removed.
  /// </summary>
  public static event SoundSystemVehicle.SelectedListenerPositionEventHandler ListenerPositionChanged;

  static SoundSystemVehicle()
  {
    SoundSystemVehicle.ModelProperty = DependencyProperty.Register(nameof (Model), typeof (int), typeof (SoundSystemVehicle), (PropertyMetadata) new FrameworkPropertyMetadata((object) 0));
    // No default is given, so ListenerPosition starts at 0, which is the code the CC handler sets,
    // and X and Y start at 0.0.
    SoundSystemVehicle.ListenerPositionProperty = DependencyProperty.Register(nameof (ListenerPosition), typeof (uint), typeof (SoundSystemVehicle), (PropertyMetadata) new FrameworkPropertyMetadata());
    SoundSystemVehicle.ListenerPositionXProperty = DependencyProperty.Register(nameof (ListenerPositionX), typeof (double), typeof (SoundSystemVehicle), (PropertyMetadata) new FrameworkPropertyMetadata());
    SoundSystemVehicle.ListenerPositionYProperty = DependencyProperty.Register(nameof (ListenerPositionY), typeof (double), typeof (SoundSystemVehicle), (PropertyMetadata) new FrameworkPropertyMetadata());
    SoundSystemVehicle.ListenerPositionChanged = (SoundSystemVehicle.SelectedListenerPositionEventHandler) null;
    FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (SoundSystemVehicle), (PropertyMetadata) new FrameworkPropertyMetadata((object) typeof (SoundSystemVehicle)));
  }

  /// <summary>
  /// Looks up every part by name and then hooks the four position ellipses. The tunnelling Preview
  /// event runs before any bubbling handler could mark the press as handled.
  /// </summary>
  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();
    this.PART_LayoutGrid = this.Template.FindName("PART_LayoutGrid", (FrameworkElement) this) as Grid;
    this.PART_ListenerArea = this.Template.FindName("PART_ListenerArea", (FrameworkElement) this) as Canvas;
    this.PART_ListenerPosition_FL = this.Template.FindName("PART_ListenerPosition_FL", (FrameworkElement) this) as Ellipse;
    this.PART_ListenerPosition_FC = this.Template.FindName("PART_ListenerPosition_FC", (FrameworkElement) this) as Ellipse;
    this.PART_ListenerPosition_FR = this.Template.FindName("PART_ListenerPosition_FR", (FrameworkElement) this) as Ellipse;
    this.PART_ListenerPosition_CC = this.Template.FindName("PART_ListenerPosition_CC", (FrameworkElement) this) as Ellipse;
    this.PART_ListenerPositionPointer = this.Template.FindName("PART_ListenerPositionPointer", (FrameworkElement) this) as Ellipse;
    this.PART_ListenerPosition_FL.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.PART_ListenerPosition_FL_PreviewMouseLeftButtonDown);
    this.PART_ListenerPosition_FC.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.PART_ListenerPosition_FC_PreviewMouseLeftButtonDown);
    this.PART_ListenerPosition_FR.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.PART_ListenerPosition_FR_PreviewMouseLeftButtonDown);
    this.PART_ListenerPosition_CC.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.PART_ListenerPosition_CC_PreviewMouseLeftButtonDown);
    this.SetToolTips();
  }

  /// <summary>
  /// Centres the pointer on the chosen ellipse: the offset is half the width difference, added to
  /// the ellipse's Canvas left and top. Example: a 30-wide ellipse at Left 100, Top 40 with a
  /// 10-wide pointer gives an offset of 10, so X=110 and Y=50. The width offset is used on both
  /// axes. Before layout both widths are 0, so the offset is 0. An ellipse with no Canvas.Left or
  /// Top gives NaN.
  /// </summary>
  private void SetListenerPositionPoint()
  {
    switch (this.ListenerPosition)
    {
      // The code set by the FL click handler.
      case 3221241856:
        double offsetFL = (this.PART_ListenerPosition_FL.ActualWidth - this.PART_ListenerPositionPointer.ActualWidth) / 2.0;
        this.ListenerPositionX = Canvas.GetLeft((UIElement) this.PART_ListenerPosition_FL) + offsetFL;
        this.ListenerPositionY = Canvas.GetTop((UIElement) this.PART_ListenerPosition_FL) + offsetFL;
        break;
      case 16384:
        double offsetFC = (this.PART_ListenerPosition_FC.ActualWidth - this.PART_ListenerPositionPointer.ActualWidth) / 2.0;
        this.ListenerPositionX = Canvas.GetLeft((UIElement) this.PART_ListenerPosition_FC) + offsetFC;
        this.ListenerPositionY = Canvas.GetTop((UIElement) this.PART_ListenerPosition_FC) + offsetFC;
        break;
      case 1073758208:
        double offsetFR = (this.PART_ListenerPosition_FR.ActualWidth - this.PART_ListenerPositionPointer.ActualWidth) / 2.0;
        this.ListenerPositionX = Canvas.GetLeft((UIElement) this.PART_ListenerPosition_FR) + offsetFR;
        this.ListenerPositionY = Canvas.GetTop((UIElement) this.PART_ListenerPosition_FR) + offsetFR;
        break;
      // Covers the CC code 0 and any unrecognised value, which falls back to CC.
      default:
        double offsetCC = (this.PART_ListenerPosition_CC.ActualWidth - this.PART_ListenerPositionPointer.ActualWidth) / 2.0;
        this.ListenerPositionX = Canvas.GetLeft((UIElement) this.PART_ListenerPosition_CC) + offsetCC;
        this.ListenerPositionY = Canvas.GetTop((UIElement) this.PART_ListenerPosition_CC) + offsetCC;
        break;
    }
  }

  /// <summary>
  /// All four handlers work in the same order: set the code, recompute the pointer, then raise the
  /// static event. Subscribers therefore see X and Y already updated.
  /// </summary>
  private void PART_ListenerPosition_CC_PreviewMouseLeftButtonDown(
    object sender,
    MouseButtonEventArgs e)
  {
    this.ListenerPosition = 0U;
    this.SetListenerPositionPoint();
    // The event is copied to a local, so the null check and the call use the same delegate.
    SoundSystemVehicle.SelectedListenerPositionEventHandler changedEvent = SoundSystemVehicle.ListenerPositionChanged;
    if (changedEvent == null)
      return;
    changedEvent((object) this, this.ListenerPosition);
  }

  private void PART_ListenerPosition_FR_PreviewMouseLeftButtonDown(
    object sender,
    MouseButtonEventArgs e)
  {
    this.ListenerPosition = 1073758208U;
    this.SetListenerPositionPoint();
    SoundSystemVehicle.SelectedListenerPositionEventHandler changedEvent = SoundSystemVehicle.ListenerPositionChanged;
    if (changedEvent == null)
      return;
    changedEvent((object) this, this.ListenerPosition);
  }

  private void PART_ListenerPosition_FC_PreviewMouseLeftButtonDown(
    object sender,
    MouseButtonEventArgs e)
  {
    this.ListenerPosition = 16384U;
    this.SetListenerPositionPoint();
    SoundSystemVehicle.SelectedListenerPositionEventHandler changedEvent = SoundSystemVehicle.ListenerPositionChanged;
    if (changedEvent == null)
      return;
    changedEvent((object) this, this.ListenerPosition);
  }

  private void PART_ListenerPosition_FL_PreviewMouseLeftButtonDown(
    object sender,
    MouseButtonEventArgs e)
  {
    this.ListenerPosition = 3221241856U;
    this.SetListenerPositionPoint();
    SoundSystemVehicle.SelectedListenerPositionEventHandler changedEvent = SoundSystemVehicle.ListenerPositionChanged;
    if (changedEvent == null)
      return;
    changedEvent((object) this, this.ListenerPosition);
  }

  /// <summary>
  /// Recomputes the pointer for the current code. Call it after layout, or after setting
  /// ListenerPosition from outside, since neither does this by itself.
  /// </summary>
  public void Refresh() => this.SetListenerPositionPoint();

  private void SetStrings()
  {
    if (this.LanguagePack == null)
      return;
    this.SetToolTips();
  }

  private void SetToolTips()
  {
  }

  /// <summary>
  /// Carries the position code as a plain uint instead of an EventArgs.
  /// </summary>
  public delegate void SelectedListenerPositionEventHandler(object sender, uint e);
}
