// Stand-in for the PieControls library: a pie chart that draws each segment's share of the
// total, as the download progress uses it (PieSegment Color and Value, PieControl.Data).
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PieControls
{
    public class PieSegment
    {
        public Color Color { get; set; }
        public double Value { get; set; }
    }

    public class PieControl : FrameworkElement
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            "Data", typeof(ObservableCollection<PieSegment>), typeof(PieControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnDataChanged));

        public ObservableCollection<PieSegment> Data
        {
            get { return (ObservableCollection<PieSegment>)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public PieControl()
        {
            Width = 40;
            Height = 40;
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PieControl pie = (PieControl)d;
            if (e.OldValue is INotifyCollectionChanged old) old.CollectionChanged -= pie.DataCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged now) now.CollectionChanged += pie.DataCollectionChanged;
        }

        private void DataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (Data == null) return;
            double total = Data.Sum(s => Math.Max(0, s.Value));
            if (total <= 0) return;
            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            Point centre = new Point(ActualWidth / 2, ActualHeight / 2);
            double start = 0;
            foreach (PieSegment segment in Data)
            {
                double share = Math.Max(0, segment.Value) / total;
                Brush brush = new SolidColorBrush(segment.Color);
                if (share >= 1)
                    dc.DrawEllipse(brush, null, centre, radius, radius);
                else if (share > 0)
                    dc.DrawGeometry(brush, null, Slice(centre, radius, start, start + share * 360));
                start += share * 360;
            }
        }

        private static Geometry Slice(Point centre, double radius, double fromAngle, double toAngle)
        {
            Func<double, Point> onCircle = angle => new Point(
                centre.X + radius * Math.Sin(angle * Math.PI / 180),
                centre.Y - radius * Math.Cos(angle * Math.PI / 180));
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(centre, true, true);
                ctx.LineTo(onCircle(fromAngle), false, false);
                ctx.ArcTo(onCircle(toAngle), new Size(radius, radius), 0, toAngle - fromAngle > 180,
                    SweepDirection.Clockwise, false, false);
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
