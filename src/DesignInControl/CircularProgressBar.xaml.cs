/*
 * Draws a circular progress arc whose sweep follows a percentage. Setting Percentage recomputes
 * Angle as Percentage × 360 / 100, and any change to Angle or Radius calls RenderArc. RenderArc
 * updates the XAML path, figure and arc segment. The arc starts at the top of the circle and ends
 * at the point Angle degrees clockwise from there. StrokeThickness and SegmentColor have no change
 * callback, so a new StrokeThickness only affects the layout at the next render.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DesignInControl
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        /// <summary>
        /// The default of 65 raises no change callback, which is why the constructor derives Angle
        /// itself.
        /// </summary>
        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register("Percentage", typeof(double), typeof(CircularProgressBar), 
                                            new PropertyMetadata((double) 65, new PropertyChangedCallback(OnPercentageChanged)));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(int), typeof(CircularProgressBar), 
                                            new PropertyMetadata((int) 1));

        public static readonly DependencyProperty SegmentColorProperty =
            DependencyProperty.Register("SegmentColor", typeof(Brush), typeof(CircularProgressBar), 
                                            new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(int), typeof(CircularProgressBar), 
                                            new PropertyMetadata((int) 30, new PropertyChangedCallback(OnPropertyChanged)));

        /// <summary>
        /// The 120 default is replaced in the constructor by the angle derived from Percentage.
        /// </summary>
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(CircularProgressBar), 
                                            new PropertyMetadata((double)120, new PropertyChangedCallback(OnPropertyChanged)));

        public CircularProgressBar()
        {
            // Must run before RenderArc, which writes to pathRoot, pathFigure and arcSegment
            // created by the XAML.
            InitializeComponent();
            // With the default 65 this gives 65 × 360 / 100 = 234; the change from 120 already
            // triggers OnPropertyChanged and a render.
            this.Angle = (this.Percentage * 360.0)/100.0;
            // Renders again explicitly; this one render still happens when the computed angle
            // happens to equal the current Angle, which raises no callback.
            this.RenderArc();
        }

        public int Radius
        {
            get
            {
                return (int)GetValue(RadiusProperty);
            }
            set
            {
                SetValue(RadiusProperty, value);
            }
        }

        public Brush SegmentColor
        {
            get
            {
                return (Brush)GetValue(SegmentColorProperty);
            }
            set
            {
                SetValue(SegmentColorProperty, value);
            }
        }

        public int StrokeThickness
        {
            get
            {
                return (int)GetValue(StrokeThicknessProperty);
            }
            set
            {
                SetValue(StrokeThicknessProperty, value);
            }
        }

        public Double Percentage
        {
            get
            {
                return (Double)GetValue(PercentageProperty);
            }
            set 
            {
                SetValue(PercentageProperty, value);
            }
        }

        public Double Angle
        {
            get
            {
                return (double)GetValue(AngleProperty);
            }
            set 
            {
                SetValue(AngleProperty, value);
            }
        }

        private static void OnPercentageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            CircularProgressBar circularProgressBar = sender as CircularProgressBar;
            // 50 percent gives 180 degrees and 100 percent gives 360; assigning Angle then fires
            // OnPropertyChanged, which redraws.
            circularProgressBar.Angle = (circularProgressBar.Percentage * 360.0) / 100.0;
        }

        private static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            CircularProgressBar circularProgressBar = sender as CircularProgressBar;
            circularProgressBar.RenderArc();
        }

        public void RenderArc()
        {
            // Top centre of the circle, in a box whose top-left corner is the origin.
            Point startPoint = new Point(Radius ,0);
            Point endPoint = ComputeCartesianCoordinate(Angle, Radius);
            // The computed point is relative to the centre, so both coordinates are shifted by
            // Radius into the box's frame.
            endPoint.X += Radius;
            endPoint.Y += Radius;

            // The box is widened by the stroke so the line's outer half is not clipped; for Radius
            // 30 and thickness 1 it is 61 units.
            pathRoot.Width = Radius * 2 + StrokeThickness;
            pathRoot.Height = Radius * 2 + StrokeThickness;
            pathRoot.Margin = new Thickness(StrokeThickness, StrokeThickness, 0, 0);

            //Large arc is the arc that spans more than 180 degrees
            bool isLargeArc = (Angle > 180.0);

            Size outerArcSize = new Size(Radius, Radius);

            pathFigure.StartPoint = startPoint;
            // At 0 or 360 degrees the end point lands on the start (360 gives about (30, 0) for
            // Radius 30). An arc whose ends coincide is drawn as nothing, so nudging the end 0.01
            // left keeps a near-full circle visible. Rounding absorbs the tiny floating error from
            // cosine and sine.
            if ((startPoint.X == Math.Round(endPoint.X)) && (startPoint.Y == Math.Round(endPoint.Y)))
                endPoint.X -= 0.01;
            arcSegment.Point = endPoint;
            arcSegment.Size = outerArcSize;
            arcSegment.IsLargeArc = isLargeArc;

        }

        //Compute (x, y) coordinates of a point on a circle given the angle
        private Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // convert to radians
            double angleRad = (Math.PI / 180.0) * (angle - 90);

            // Subtracting 90 puts 0 degrees at the top; angle 90 with radius 30 gives (30, 0),
            // which becomes (60, 30) after the shift in RenderArc.
            double x = radius * Math.Cos(angleRad);
            double y = radius * Math.Sin(angleRad);

            return new Point(x, y);
        }
    }
}
