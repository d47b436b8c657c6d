/*
 * Extends the knob with a ring of scale marks drawn on the template's PART_Scale canvas. Each
 * ScalePoint's value is placed at the angle the knob would show for it, and its text selects a
 * tick, a dot or a label. The scale is rebuilt when the template is applied and whenever the
 * ScalePoints collection changes. Editing a point already in the collection, or changing the
 * knob's range or angles, does not redraw it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Controls
{
    /// <summary>
    /// Plain data for one scale mark. Its properties are ordinary CLR properties, so changing them
    /// raises no notification.
    /// </summary>
    public class ScalePoint : DependencyObject
    {
        public double Value {get;set;}
        public string Text{ get; set;}
        public Brush Foreground { get; set; }
        public int Size { get; set; }
    }

    public class ScaleKnob : Knob
    {
        static ScaleKnob()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScaleKnob), new FrameworkPropertyMetadata(typeof(ScaleKnob)));
        }
        /// <summary>
        /// Each instance gets its own collection, set through the read-only key. Listening to it
        /// means adding or removing points redraws the scale.
        /// </summary>
        public ScaleKnob()
        {
            SetValue(ScalePointsPropertyKey, new ObservableCollection<ScalePoint>());
            ScalePoints.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ScalePoints_CollectionChanged);
        } 

        protected Canvas PART_Scale;

        /// <summary>
        /// DrawScale does nothing until PART_Scale is found, so the scale is drawn here once the
        /// template is in place.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PART_Rotating = Template.FindName("PART_Rotating", this) as Canvas;
            PART_Scale = Template.FindName("PART_Scale", this) as Canvas;
            DrawScale();
        }

        void ScalePoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DrawScale();
        }

        /// <summary>
        /// Rebuilds every mark on each call. "|" draws a red tick, "*" a black dot, null or empty
        /// text draws nothing, and any other text becomes a label of FontSize Size (the knob's
        /// FontSize when Size is not positive).
        /// </summary>
        protected void DrawScale()
        {
            if (PART_Scale != null)
            {
                PART_Scale.Children.Clear();
                if (ScalePoints != null)
                {
                    for (int i = 0; i < ScalePoints.Count; i++)
                    {
                        // Marks sit on a circle of radius 75 centred at (90, 90) in PART_Scale
                        // coordinates. These numbers are fixed whatever the control's size.
                        double rayon = 75;
                        double width = 90;
                        double height = 90;

                        // Angle 0 is straight up and positive angles run clockwise: x = 90 +
                        // 75·sin and y = 90 − 75·cos. For example, 90 degrees puts the mark centre
                        // at (165, 90), and -150 puts it at about (52.5, 155).
                        double angle = ValueToAngle(ScalePoints[i].Value);
                        double angleRadian = angle * Math.PI / 180;
                        UIElement element = null;
                        switch (ScalePoints[i].Text)
                        {
                            case "|":
                                // The tick is turned by the same angle so it points along the
                                // radius. RenderTransformOrigin 0.5,0.5 makes it rotate about its
                                // own centre.
                                RotateTransform trans = new RotateTransform()
                                {
                                    Angle = angle
                                };
                                TransformGroup trg = new TransformGroup();
                                trg.Children.Add(trans);

                                double lineLength = 10;
                                double lineWidth = 10;
                                double lineStrokeThickness = 4;

                                Line line1 = new Line()
                                {
                                    RenderTransformOrigin = new Point(0.5, 0.5),
                                    Height = lineLength,
                                    Width = lineWidth,
                                    Stroke = Brushes.Red,
                                    X1 = lineWidth / 2,
                                    Y1 = -lineLength / 2,
                                    X2 = lineWidth / 2,
                                    Y2 = lineLength / 2,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    StrokeThickness = lineStrokeThickness,
                                    RenderTransform = trg
                                };
                                // Subtracting half the element's size puts its centre, not its
                                // top-left corner, on the circle.
                                double x1 = width + rayon * Math.Sin(angleRadian) - lineWidth / 2;
                                double y1 = height - rayon * Math.Cos(angleRadian) - lineLength / 2;
                                line1.SetValue(Canvas.LeftProperty, x1);
                                line1.SetValue(Canvas.TopProperty, y1);
                                element = line1;
                                break;
                            case "*":
                                double dotHeight = 10;
                                double dotWidth = 10;
                                Ellipse dot = new Ellipse()
                                {
                                    RenderTransformOrigin = new Point(0.5, 0.5),
                                    Fill = Brushes.Black,
                                    Width = dotWidth,
                                    Height = dotHeight,
                                };
                                double xd1 = width + rayon * Math.Sin(angleRadian) - dotWidth / 2;
                                double yd1 = height - rayon * Math.Cos(angleRadian) - dotHeight / 2;
                                dot.SetValue(Canvas.LeftProperty, xd1);
                                dot.SetValue(Canvas.TopProperty, yd1);
                                element = dot;
                                break;
                            case "":
                                break;
                            case null:
                                break;
                            default:
                                Label text = new Label()
                                {
                                    RenderTransformOrigin = new Point(0.5, 0.5),
                                    Foreground = ScalePoints[i].Foreground,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    HorizontalContentAlignment = HorizontalAlignment.Center,
                                    VerticalContentAlignment = VerticalAlignment.Center,
                                    Content = ScalePoints[i].Text,
                                    Padding = new Thickness(0),
                                    FontSize = ScalePoints[i].Size > 0 ? ScalePoints[i].Size : FontSize,
                                };
                                // Measuring with unbounded space fills DesiredSize before layout
                                // runs. That gives the label's size so it can be centred on the
                                // circle.
                                text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                double tx = width + rayon * Math.Sin(angleRadian) - text.DesiredSize.Width / 2;
                                double ty = height - rayon * Math.Cos(angleRadian) - text.DesiredSize.Height / 2;
                                text.SetValue(Canvas.LeftProperty, tx);
                                text.SetValue(Canvas.TopProperty, ty);
                                element = text;
                                break;
                        }
                        if (element != null)
                        {
                            // Inserting at index 0 places each later mark before the earlier ones
                            // in the child list. Earlier marks therefore draw on top where marks
                            // overlap.
                            PART_Scale.Children.Insert(0, element);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Read-only dependency property: callers can add and remove points but cannot replace the
        /// collection itself.
        /// </summary>
        private static readonly DependencyPropertyKey ScalePointsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "ScalePoints",
                typeof(ObservableCollection<ScalePoint>),
                typeof(Knob),
                new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ScalePointsProperty = ScalePointsPropertyKey.DependencyProperty;

        public ObservableCollection<ScalePoint> ScalePoints
        {
            get
            {
                return (ObservableCollection<ScalePoint>)GetValue(ScalePointsProperty);
            }
        }

    }
}
