// Stand-in for the chart control of System.Windows.Forms.DataVisualization.Charting. Mono's copy
// throws NotImplementedException when chart areas or series are added, so PumpViewModel and
// Dataset use this one: it holds what the code sets and draws nothing.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        Point,
        Spline
    }

    public enum AxisType
    {
        Primary,
        Secondary
    }

    /// <summary>
    /// Unlike the library's AxisEnabled, which also has Auto and numbers False differently, this
    /// stub's enum has only False and True.
    /// </summary>
    public enum AxisEnabled
    {
        False,
        True
    }

    public class Chart : Control
    {
        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();
        public SeriesCollection Series { get; } = new SeriesCollection();
    }

    public class ChartAreaCollection
    {
        private readonly List<ChartArea> _areas = new List<ChartArea>();

        public ChartArea this[int index] => _areas[index];
        public int Count => _areas.Count;

        public ChartArea Add(string name)
        {
            var area = new ChartArea { Name = name };
            _areas.Add(area);
            return area;
        }
    }

    public class SeriesCollection : IEnumerable<Series>
    {
        private readonly List<Series> _series = new List<Series>();

        public int Count => _series.Count;

        public void Add(Series series)
        {
            _series.Add(series);
        }

        public Series Add(string name)
        {
            var series = new Series { Name = name };
            _series.Add(series);
            return series;
        }

        public IEnumerator<Series> GetEnumerator() => _series.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ChartArea
    {
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
        public ElementPosition Position { get; } = new ElementPosition();
        public ElementPosition InnerPlotPosition { get; } = new ElementPosition();
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Axis AxisY2 { get; } = new Axis();
    }

    public class ElementPosition
    {
        private RectangleF _rectangle;

        public void FromRectangleF(RectangleF rectangle)
        {
            _rectangle = rectangle;
        }

        public RectangleF ToRectangleF()
        {
            return _rectangle;
        }
    }

    /// <summary>
    /// An axis; NaN as Minimum or Maximum means the chart scales it by itself.
    /// </summary>
    public class Axis
    {
        public string Name { get; set; }
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public double Interval { get; set; }
        public double Crossing { get; set; } = double.NaN;
        public int LineWidth { get; set; } = 1;
        public bool IsStartedFromZero { get; set; } = true;
        /// <summary>
        /// Enabled starts as True in this stub; in the library it starts as Auto.
        /// </summary>
        public AxisEnabled Enabled { get; set; } = AxisEnabled.True;
        public Grid MajorGrid { get; } = new Grid();
        public TickMark MajorTickMark { get; } = new TickMark();
        public TickMark MinorTickMark { get; } = new TickMark();
        public LabelStyle LabelStyle { get; } = new LabelStyle();
    }

    public class Grid
    {
        public Color LineColor { get; set; } = Color.Black;
        public bool Enabled { get; set; } = true;
    }

    public class TickMark : Grid
    {
    }

    public class LabelStyle
    {
        public Color ForeColor { get; set; } = Color.Black;
        public bool Enabled { get; set; } = true;
        public Font Font { get; set; }
    }

    public class Series
    {
        public string Name { get; set; }
        public string ChartArea { get; set; }
        public SeriesChartType ChartType { get; set; }
        public string Legend { get; set; }
        public bool IsVisibleInLegend { get; set; } = true;
        public AxisType YAxisType { get; set; }
        public Color Color { get; set; }
        public Color BorderColor { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class DataPoint
    {
        public DataPoint(double x, double y)
        {
            XValue = x;
            YValues = new[] { y };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    public class DataPointCollection : IEnumerable<DataPoint>
    {
        private readonly List<DataPoint> _points = new List<DataPoint>();

        public int Count => _points.Count;

        /// <summary>
        /// AddXY returns nothing in this stub; in the library it returns the new point's index.
        /// </summary>
        public void AddXY(double x, double y)
        {
            _points.Add(new DataPoint(x, y));
        }

        /// <summary>
        /// Adds a point at (x, y), as AddXY does.
        /// </summary>
        public void Add(double x, double y)
        {
            // The library's Add takes only Y values, so there both numbers would be Y values of
            // one point; this stub takes the first as X.
            AddXY(x, y);
        }

        public IEnumerator<DataPoint> GetEnumerator() => _points.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
