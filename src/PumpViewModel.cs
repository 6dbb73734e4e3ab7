/*
 * Models a pump link: its rated parameters, and three flow-based curves (head, power, efficiency)
 * stored by name in Datasets. It can show these curves in a WinForms grid or chart. CurveFit sorts
 * and fits each curve. When only one of efficiency and power is fitted, it rebuilds both from the
 * head curve's flows with P = Q·H/Eff/3.6. AddCurve draws raw points and fitted splines. It sends
 * the efficiency series through CreateYAxis onto overlay chart areas 1 and 2 so that it gets its
 * own axis, then sets axis limits from the datasets' ranges. ToString writes the pump as one
 * tab-separated line.
 */
using Hydro.CommonBase;
using Hydro.Core;
using Hydro.Core.ObjectEnum;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Security.Policy;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;

namespace Hydro.MapView
{
    [Serializable]
    public class PumpViewModel : LinkViewModel
    {
        /// <summary>
        /// Holds the curves, keyed by the names in CurveStrings. It is serialized, while the
        /// curve-view properties below carry JsonIgnore and only read or create entries here.
        /// </summary>
        [Browsable(false)]
        public dict<string, Dataset> Datasets { get; set; } = new dict<string, Dataset>();
        [Category("计算参数")]
        [DisplayName("流量扬程曲线")]
        [JsonIgnore]
        public List<PointF> HeadCurvePoints
        {
            // Returns null when the entry is missing or null. Otherwise it returns the dataset's
            // own list, so edits to the returned list change the dataset.
            get => Datasets.TryGetValue("流量扬程曲线", out var dataset) && dataset != null ? dataset._data : null;
            set
            {
                // Creates the entry with this pump as the second constructor argument, replacing a
                // null entry. It then assigns the backing list directly rather than through Data.
                if (!Datasets.TryGetValue("流量扬程曲线", out Dataset dataset) || dataset == null) Datasets["流量扬程曲线"] = dataset = new Dataset("流量扬程曲线", this);
                dataset._data = value;
            }
        }
        [Category("计算参数")]
        [DisplayName("流量效率曲线")]
        [JsonIgnore]
        public List<PointF> EfficCurvePoints
        {
            get => Datasets.TryGetValue("流量效率曲线", out var dataset) && dataset != null ? dataset._data : null;
            set
            {
                if (!Datasets.TryGetValue("流量效率曲线", out Dataset dataset) || dataset == null) Datasets["流量效率曲线"] = dataset = new Dataset("流量效率曲线", this);
                dataset._data = value;
            }
        }

        /// <summary>
        /// Joined with tabs and written at the end of the ToString line.
        /// </summary>
        [Browsable(false)]
        public List<string> Parameters { get; set; }

        [Category("计算参数")]
        public double 额定转速 { get; set; } = 1500;
        [Category("计算参数")]
        public double 额定流量 { get; set; } = 200;
        [Category("计算参数")]
        public double 额定扬程 { get; set; } = 50;
        [Category("计算参数")]
        public double 额定功率 { get; set; } = 75;
        /// <summary>
        /// Written after SPEED in ToString. Unlike its neighbours, it has no Category attribute.
        /// </summary>
        public double 转速比 { get; set; } = 1;
        [Category("计算参数")]   
        [DisplayName("当前转速")]
        public double 当前转速 { get; set; } = 1500;
        [Category("计算结果")]
        [DisplayName("扬程")]
        [Browsable(true)]
        public new float EN_HEADLOSS => -base.EN_HEADLOSS;
        [Browsable(false)]
        public new float EN_VELOCITY => base.EN_VELOCITY;
        [Browsable(false)]
        public string HeadCurve { get; set; } = "PumpDefault";
        /// <summary>
        /// Forwards to the base Name and hides it from the property grid.
        /// </summary>
        [Browsable(false)]
        public string Name
        {
            get => base.Name;
            set => base.Name = value;
        }
        /// <summary>
        /// The three curve keys that Copy creates in the new instance before copying points into
        /// them.
        /// </summary>
        public static List<string> CurveStrings = new List<string>()
        {
            "流量扬程曲线",
            "流量功率曲线",
            "流量效率曲线"
        };
        [Category("基本信息")]
        [DisplayName("水泵类型")]
        // 泵的类型
        public PumpType Type { get; set; }
        // 流量扬程曲线
        [Browsable(false)]
        [JsonIgnore]
        public Dataset 流量扬程曲线
        {
            get
            {
                // Reading this getter adds a missing entry, built without an owner argument. After
                // that, loops over Datasets in CurveFit and AddCurve also see the entry.
                if (!Datasets.ContainsKey("流量扬程曲线")) Datasets.Add("流量扬程曲线", new Dataset("流量扬程曲线"));
                return Datasets["流量扬程曲线"];
            }
        }
        // 流量功率曲线
        [Browsable(false)]
        [JsonIgnore]
        public Dataset 流量功率曲线
        {
            get
            {
                if (!Datasets.ContainsKey("流量功率曲线")) Datasets.Add("流量功率曲线", new Dataset("流量功率曲线"));
                return Datasets["流量功率曲线"];
            }
        }
        // 流量效率曲线
        [Browsable(false)]
        [JsonIgnore]
        public Dataset 流量效率曲线
        {
            get
            {
                if (!Datasets.ContainsKey("流量效率曲线")) Datasets.Add("流量效率曲线", new Dataset("流量效率曲线"));
                return Datasets["流量效率曲线"];
            }
        }
       
        [Browsable(false)]
        public string factoryName { get; set; }
        [JsonIgnore]
        [Browsable(false)]
        public Factory factory { get; set; }
     
        /// <summary>
        /// Builds a new pump with the rated values, Type, a shared factory reference, copied curve
        /// points and copied ranges, then refits it.
        /// </summary>
        public PumpViewModel Copy()
        {
            var v = new PumpViewModel();
            v.Name = Name;
            
            v.额定流量 = this.额定流量;
            v.额定扬程 = this.额定扬程;
            v.额定功率 = this.额定功率;
            v.额定转速 = this.额定转速;
            v.当前转速 = this.当前转速;
            v.Type = Type;
            v.factory = factory;
            // Only the CurveStrings keys exist in the copy, so the indexer below requires every
            // source key to be one of them.
            foreach (var str in CurveStrings)
                if (!v.Datasets.ContainsKey(str)) v.Datasets.Add(str, new Dataset(str, v));
            foreach (var kv in Datasets)
            {
                var points = new List<PointF>();
                // PointF is a struct, so the new list holds independent values. Later edits to the
                // copy's points do not touch this pump's points.
                kv.Value._data.ForEach(m => points.Add(m));
                v.Datasets[kv.Key].Data = points;
                // The single range ran is built from double.MaxValue and double.MinValue, then
                // passed as the first Union operand for both the X and the Y range.
                DRange ran = new DRange(double.MaxValue, double.MinValue);
                v.Datasets[kv.Key].range_X = DRange.Union(ran, kv.Value.range_X);
                v.Datasets[kv.Key].range_Y = DRange.Union(ran, kv.Value.range_Y);

            }
            // Refitting gives the copy its own fitted curves and may also derive a missing power
            // or efficiency curve.
            v.CurveFit();
            return v;
        }
        /// <summary>
        /// Fits every dataset, then fills in whichever of efficiency or power is missing from the
        /// other, using the head curve's points.
        /// </summary>
        public void CurveFit()
        {
            foreach (var kv in Datasets)
            {
                // Sorts by flow in ascending order before fitting. Because this runs before the
                // HasData check, each dataset's Data must be non-null even when it is empty.
                kv.Value.Data.Sort(delegate (PointF a, PointF b) { return a.X > b.X ? 1 : (a.X == b.X ? 0 : -1); });
                if (kv.Value.HasData)
                {
                    kv.Value.CurveFit();
                }
            }
            var HeadKey = "流量扬程曲线";
            var EfficKey = "流量效率曲线";
            var PowerKey = "流量功率曲线";

            // Makes sure both keys exist before they are indexed. The head entry is not created
            // here, yet both branches below read it.
            if (!Datasets.ContainsKey(EfficKey)) Datasets.Add(EfficKey, new Dataset(EfficKey)); if (!Datasets.ContainsKey(PowerKey)) Datasets.Add(PowerKey, new Dataset(PowerKey));
            // Derives power when only efficiency is fitted. For example, Q=200, H=50, Eff=75 gives
            // 200*50/75/3.6 ≈ 37.04. An efficiency of 0 gives an infinite power value.
            if (Datasets[EfficKey].IsFitted && !Datasets[PowerKey].IsFitted)
            {// 用流量，扬程，效率计算功率
                var p1 = new List<PointF>();
                var p2 = new List<PointF>();
                foreach (PointF pp in this.Datasets[HeadKey].Data)
                {
                    float Q = pp.X, H = pp.Y;
                    float Eff = (float)this.Datasets[EfficKey].Evaluate(Q);
                    float Power = Q * H / Eff / 3.6f;
                    p1.Add(new PointF(Q, Eff));
                    p2.Add(new PointF(Q, Power));
                }
                // The efficiency points are replaced by values sampled at the head curve's flows,
                // so both curves are refitted on the same X values and the original efficiency
                // points are dropped.
                Datasets[EfficKey].Data = p1;
                Datasets[PowerKey].Data = p2;

                Datasets[EfficKey].CurveFit();
                Datasets[PowerKey].CurveFit();
            }

            // The reverse case. For example, Q=200, H=50, Power=37.04 gives Eff ≈ 10000/37.04/3.6
            // ≈ 75. The check runs after the first branch may already have refitted both curves.
            if (!Datasets[EfficKey].IsFitted && Datasets[PowerKey].IsFitted)
            {// 用流量，扬程，功率计算效率
                var p1 = new List<PointF>();
                var p2 = new List<PointF>();
                foreach (PointF pp in this.Datasets[HeadKey].Data)
                {
                    float Q = pp.X, H = pp.Y;
                    float Power = (float)this.Datasets[PowerKey].Evaluate(Q);
                    float Eff = Q * H / Power / 3.6f;
                    p1.Add(new PointF(Q, Eff));
                    p2.Add(new PointF(Q, Power));
                }
                Datasets[EfficKey].Data = p1;
                Datasets[PowerKey].Data = p2;

                Datasets[EfficKey].CurveFit();
                Datasets[PowerKey].CurveFit();
            }

        }
        /// <summary>
        /// Writes one row per head point: flow rounded to 1 decimal, then head, power and
        /// efficiency rounded to 2. The grid needs at least four columns. A column stays 0 when its
        /// curve is not fitted.
        /// </summary>
        public void ShowInGrid(DataGridView dataGridView)
        {
            dataGridView.Rows.Clear();
            for (int i = 0; i < 流量扬程曲线.Data.Count; i++)
            {
                PointF v = 流量扬程曲线.Data[i];
                double power = 0;
                double effic = 0;
                if (流量功率曲线.IsFitted)
                {
                    // Looks for a stored point with exactly the same flow. Find returns (0,0) when
                    // there is none, which triggers Evaluate. A real point at (0,0) therefore also
                    // goes to Evaluate, at flow 0.
                    PointF vector = 流量功率曲线.Data.Find(p => p.X == v.X);
                    if (vector == default(PointF))
                        power = 流量功率曲线.Evaluate(v.X);
                    else
                        power = vector.Y;
                }
                if (流量效率曲线.IsFitted)
                {
                    PointF vector = 流量效率曲线.Data.Find(p => p.X == v.X);
                    if (vector == default(PointF))
                        effic = 流量效率曲线.Evaluate(v.X);
                    else
                        effic = vector.Y;
                }

                dataGridView.Rows.Add(Math.Round(v.X, 1), Math.Round(v.Y, 2), Math.Round(power, 2), Math.Round(effic, 2));
            }
        }

        /// <summary>
        /// With mode true, the series is not added to the chart itself. CreateYAxis adds a copy of
        /// it on the overlay areas instead.
        /// </summary>
        public void AddSeries(Chart chart, Series series, bool mode, Color color)
        {
            series.Color = color;
            if (mode == true)
            {
                
                CreateYAxis(chart, chart.ChartAreas[0], series, -8, 1, color);
            }
            else
            {
                chart.Series.Add(series);
            }
        }

        /// <summary>
        /// Plots one curve, or all curves, then sets axis styles and limits. Datasets[type] must
        /// exist, or the indexer throws. Series names repeat between calls, so the chart's series
        /// must be cleared before calling again.
        /// </summary>
        public void AddCurve(Chart chart, string type = "流量扬程曲线", bool onlyOne = false, DRange Force_range_X = null)
        {
            string HeadKey = "流量扬程曲线";
            string PowerKey = "流量功率曲线";
            string EfficKey = "流量效率曲线";

            Series series;
            List<PointF> points;
            if (onlyOne)
            {
                // With onlyOne, only this type's fitted curve is added, clipped to Force_range_X.
                // Nothing is drawn if the curve is not fitted, but the axis setup below still
                // runs.
                if (Datasets[type].IsFitted)
                {
                    points = Datasets[type].FittedCurvebyRange(Force_range_X);
                    series = AddSeries("ChartArea1", SeriesChartType.Spline, Datasets[type].Legend, Datasets[type].axisType, factoryName + "_" + Name + "_" + type, points, true);
                    chart.Series.Add(series);
                }
            }
            else
            {
                // The overlay areas, once CreateYAxis has made them, are hidden first. CreateYAxis
                // makes the axis area visible again only when efficiency is added.
                if (chart.ChartAreas.Count > 1)
                {
                    chart.ChartAreas[1].Visible = false;
                    chart.ChartAreas[2].Visible = false;
                }

                // The raw points become a point series named type+"点", hidden from the legend.
                points = Datasets[type].Data;
                series = AddSeries("ChartArea1", SeriesChartType.Point, Datasets[type].Legend, Datasets[type].axisType, type + "点", points, false);
                AddSeries(chart, series, type == EfficKey, Datasets[type].Color);
                var Eseries = series;
                // Adds every fitted curve as a spline named factoryName_Name_key. The efficiency
                // curve again goes to the overlay.
                foreach (var kv in Datasets)
                {
                    var curve_key = kv.Key;
                    if (Datasets[curve_key].IsFitted)
                    {
                        points = Datasets[curve_key].FittedCurve;
                        series = AddSeries("ChartArea1", SeriesChartType.Spline, Datasets[curve_key].Legend, Datasets[curve_key].axisType, factoryName + "_" + Name + "_" + curve_key, points, true);
                        AddSeries(chart, series, curve_key == EfficKey, Datasets[curve_key].Color);
                    }
                }



                // When nothing but an empty point series exists, it gets two points at negative
                // coordinates, outside the fixed 0–3000 by 0–50 axes. The legend entry shows while
                // nothing is plotted, and the method returns before the range logic.
                if (chart.Series.Count == 1 && Eseries.Points.Count == 0)
                {
                    Eseries.Points.Add(-2, -2);
                    Eseries.Points.Add(-1, -1);
                    Eseries.IsVisibleInLegend = true;
                    Eseries.YAxisType = AxisType.Primary;

                    chart.ChartAreas[0].AxisX.Minimum = 0;
                    chart.ChartAreas[0].AxisX.Maximum = 3000;

                    chart.ChartAreas[0].AxisY.Minimum = 0;
                    chart.ChartAreas[0].AxisY.Maximum = 50;


                    chart.ChartAreas[0].AxisY2.Minimum = 0;
                    chart.ChartAreas[0].AxisY2.Maximum = 500;
                    return;
                }
            }



            DRange force_range = null;
            chart.ChartAreas[0].AxisY2.Interval = 25;

            chart.ChartAreas[0].AxisX.Name = "流量";
            chart.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.FromArgb(40, Color.Black);
            chart.ChartAreas[0].AxisX.MajorTickMark.LineColor = Color.FromArgb(40, Color.Black);

            chart.ChartAreas[0].AxisY.MajorTickMark.LineColor = Color.FromArgb(128, Color.Black);
            chart.ChartAreas[0].AxisY.MajorTickMark.LineColor = Color.FromArgb(60,Color.Black);
            chart.ChartAreas[0].AxisY2.MajorTickMark.LineColor = Color.FromArgb(128, Color.Red);
            chart.ChartAreas[0].AxisY2.MajorTickMark.LineColor = Color.FromArgb(60, Color.Red);

            chart.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.FromArgb(60, Color.Black);
            chart.ChartAreas[0].AxisY2.MajorGrid.LineColor = Color.FromArgb(10, Color.Red);



            chart.ChartAreas[0].AxisY.LabelStyle.ForeColor = Color.Blue;
            chart.ChartAreas[0].AxisY2.LabelStyle.ForeColor = Color.Orange;
            // X limits come from the first valid range in this order: Force_range_X, this type's
            // range, the head range. Otherwise a NaN-built range is used, and the limits change
            // only if isValid accepts it.
            if (Force_range_X != null && Force_range_X.isValid)
                force_range = Force_range_X;
            else if (Datasets[type].range_X != null && Datasets[type].range_X.isValid)
                force_range = Datasets[type].range_X;
            else if (Datasets[HeadKey].range_X != null && Datasets[HeadKey].range_X.isValid)
                force_range = Datasets[HeadKey].range_X;
            else
                force_range = new DRange(double.NaN, double.NaN);
            if (force_range.isValid)
            {
                chart.ChartAreas[0].AxisX.Minimum = force_range.Min;
                chart.ChartAreas[0].AxisX.Maximum = force_range.Max;


                if (chart.ChartAreas.Count > 1)
                {
                    chart.ChartAreas[2].AxisX.Minimum = force_range.Min;
                    chart.ChartAreas[2].AxisX.Maximum = force_range.Max;
                    // Sets the overlay's crossing at 96% of the X span. For example, a range of
                    // 0–3000 gives 2880.
                    chart.ChartAreas[2].AxisX.Crossing = force_range.Min + (force_range.Max - force_range.Min) * 0.96;
                }
            }
            // The primary Y axis follows the head range. NaN limits put the axis back on automatic
            // scaling.
            if (Datasets[HeadKey].range_Y != null && Datasets[HeadKey].range_Y.isValid)
            {
                chart.ChartAreas[0].AxisY.Minimum = Datasets[HeadKey].range_Y.Min;
                chart.ChartAreas[0].AxisY.Maximum = Datasets[HeadKey].range_Y.Max;

            }
            else
            {
                chart.ChartAreas[0].AxisY.Minimum = double.NaN;
                chart.ChartAreas[0].AxisY.Maximum = double.NaN;

            }
            // The secondary Y axis follows the power range, or falls back to 0–500.
            if (Datasets[PowerKey].range_Y != null && Datasets[PowerKey].range_Y.isValid)
            {
                DRange ran = Datasets[PowerKey].range_Y;
                chart.ChartAreas[0].AxisY2.Minimum = ran.Min;
                chart.ChartAreas[0].AxisY2.Maximum = ran.Max;
            }
            else
            {
                chart.ChartAreas[0].AxisY2.Minimum = 0;
                chart.ChartAreas[0].AxisY2.Maximum = 500;
            }


            {
                // Styles overlay area 2 only when CreateYAxis has already made it. Its axis
                // follows the efficiency range, or falls back to 0–100.
                if (chart.ChartAreas.Count > 1)
                {    
                    chart.ChartAreas[2].AxisY2.Interval = 10;
                    chart.ChartAreas[2].AxisY2.MajorTickMark.LineColor = Color.FromArgb(60, Color.Blue);
                    chart.ChartAreas[2].AxisY2.MinorTickMark.LineColor = Color.FromArgb(20, Color.Blue);
                    chart.ChartAreas[2].AxisY2.MajorGrid.LineColor = Color.FromArgb(60, Color.Blue);
                    if (Datasets[EfficKey].range_Y != null && Datasets[EfficKey].range_Y.isValid)
                    {
                        chart.ChartAreas[2].AxisY2.Minimum = Datasets[EfficKey].range_Y.Min;
                        chart.ChartAreas[2].AxisY2.Maximum = Datasets[EfficKey].range_Y.Max;
                    }
                    else
                    {
                        chart.ChartAreas[2].AxisY2.Minimum = 0;
                        chart.ChartAreas[2].AxisY2.Maximum = 100;
                    }
                }
            }
        }

        /// <summary>
        /// On the first call, adds a hidden area at index 1 and a visible axis area at index 2.
        /// Later calls reuse indexes 1 and 2. Both areas copy the position of the main area so that
        /// they lie exactly over it.
        /// </summary>
        public void CreateYAxis(Chart chart, ChartArea area, Series series, float axisOffset, float labelsSize, Color color)
        {
            ChartArea Area, AxisArea;
          

            if (chart.ChartAreas.Count == 1)
            {
                // The axis area's name uses series.ChartArea as it was before the reassignment
                // below, for example "AxisY_ChartArea1".
                Area = chart.ChartAreas.Add("ChartArea_" + series.Name);
                AxisArea = chart.ChartAreas.Add("AxisY_" + series.ChartArea);
            }
            else
            {
                Area = chart.ChartAreas[1];
                AxisArea = chart.ChartAreas[2];
            }

            Area.Visible = false;
            Area.BackColor = Color.Transparent;
            Area.BorderColor = Color.Transparent;
            Area.Position.FromRectangleF(area.Position.ToRectangleF());
            Area.InnerPlotPosition.FromRectangleF(area.InnerPlotPosition.ToRectangleF());
            
            Area.AxisX.MajorGrid.Enabled = false;
            Area.AxisX.MajorTickMark.Enabled = false;
            Area.AxisX.LabelStyle.Enabled = false;
            Area.AxisY.Enabled = AxisEnabled.False;
            Area.AxisY2.Enabled = AxisEnabled.False;
            Area.AxisY2.MajorGrid.Enabled = false;
            Area.AxisY2.MajorTickMark.Enabled = false;
            Area.AxisY2.LabelStyle.Enabled = false;
            Area.AxisY2.IsStartedFromZero = area.AxisY.IsStartedFromZero;
            // The passed series is only pointed at the hidden area and is not added to the chart
            // here. It serves as the template for the copy below.
            series.ChartArea = Area.Name;

            AxisArea.Visible = true;
            AxisArea.BackColor = Color.Transparent;
            AxisArea.BorderColor = Color.Transparent;
            AxisArea.Position.FromRectangleF(chart.ChartAreas[0].Position.ToRectangleF());           
            AxisArea.InnerPlotPosition.FromRectangleF(chart.ChartAreas[0].InnerPlotPosition.ToRectangleF());

            // The copy takes the template's name and is drawn on the visible axis area's secondary
            // Y axis. This is what gives efficiency its own labelled scale.
            Series Eseries = chart.Series.Add(series.Name);
            Eseries.YAxisType = AxisType .Secondary;
            Eseries.ChartType = series.ChartType;
            // Only the first Y value of each point is carried over.
            foreach (var p in series.Points)
                Eseries.Points.AddXY(p.XValue, p.YValues[0]);
            Eseries.IsVisibleInLegend = true;
            Eseries.Color = color;
            Eseries.BorderColor = Color.Transparent;
            Eseries.ChartArea = AxisArea.Name;

            AxisArea.AxisX.LineWidth = 0;

            AxisArea.AxisX.MajorGrid.Enabled = false;
            AxisArea.AxisX.MajorTickMark.Enabled = false;
            AxisArea.AxisX.LabelStyle.Enabled = false;
            AxisArea.AxisY.Enabled = AxisEnabled.False;
            AxisArea.AxisY2.Enabled = AxisEnabled.True;
            AxisArea.AxisY2.MajorGrid.Enabled = false;
            AxisArea.AxisY2.IsStartedFromZero = area.AxisY.IsStartedFromZero;
            AxisArea.AxisY2.LabelStyle.Font = area.AxisY.LabelStyle.Font;
            AxisArea.AxisY2.LabelStyle.ForeColor = color;
        }
        /// <summary>
        /// Builds a series without adding it to any chart. Null Points gives an empty series.
        /// </summary>
        private Series AddSeries(string Area, SeriesChartType type, String Legend, AxisType axisType, string Name, List<PointF> Points, bool showLegend = true)
        {
            var series = new Series();
            series.ChartArea = Area;
            series.ChartType = type;
            series.Legend = Legend;
            series.Name = Name;
            series.IsVisibleInLegend = showLegend;
            series.YAxisType = axisType;
            if (Points != null)
                Points.ForEach(p => series.Points.AddXY(p.X, p.Y));
            return series;
        }

        /// <summary>
        /// For example, ID P1, nodes J1 and J2, HeadCurve PumpDefault, 转速比 1 and null Parameters
        /// give "P1\tJ1\tJ2\tHead\tPumpDefault\tSPEED\t1\t\t;\t". A null argument formats as empty
        /// text.
        /// </summary>
        public override string ToString()
        {
            string parameters = Parameters == null ? null : string.Join("\t", Parameters);
            return string.Format("{0}\t{1}\t{2}\tHead\t{3}\tSPEED\t{4}\t{5}\t;\t", ID, Node1, Node2, HeadCurve, 转速比, parameters);
        }
    }
}
