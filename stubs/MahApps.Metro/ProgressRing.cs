// Stand-in for MahApps.Metro's ProgressRing: the only member the program uses is IsActive.
// While active it shows a turning arc; when not active it shows nothing.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(ProgressRing),
            new FrameworkPropertyMetadata(true, (d, e) => ((ProgressRing)d).UpdateState()));

        private readonly Path arc;
        private readonly RotateTransform rotation = new RotateTransform();

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public ProgressRing()
        {
            Width = 60;
            Height = 60;
            IsHitTestVisible = false;
            // Draws one steel-blue arc in code and ignores any template, so Foreground and styles
            // leave it unchanged; MahApps builds its ring from a control template of small dots
            // painted with the Foreground brush.
            arc = new Path
            {
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 6,
                Stretch = Stretch.Uniform,
                Data = Geometry.Parse("M 30,3 A 27,27 0 1 1 3,30"),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = rotation
            };
            AddVisualChild(arc);
            AddLogicalChild(arc);
            UpdateState();
        }

        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index) { return arc; }

        protected override Size MeasureOverride(Size constraint)
        {
            arc.Measure(constraint);
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            arc.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private void UpdateState()
        {
            arc.Visibility = IsActive ? Visibility.Visible : Visibility.Collapsed;
            DoubleAnimation turn = IsActive
                ? new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever }
                : null;
            rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
        }
    }
}
