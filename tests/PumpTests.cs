/*
 * Checks Dataset curve fitting, evaluation and solving, the speed scaling of pump curves, derived
 * power and efficiency curves, grid and chart output, and FactoryList saving and loading. Dataset
 * fits a polynomial of a given degree to points, evaluates it, solves for the flow at a given
 * head, and samples a fitted curve. PumpViewModel holds three datasets: 流量扬程曲线, 流量功率曲线 and 流量效率曲线.
 * Its CurveFit derives power from head and efficiency, or efficiency from head and power. The
 * charts made by NewChart have the three areas that AddCurve draws into.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Hydro.CommonBase;
using Hydro.Core.ObjectEnum;
using Hydro.MapView;
using Xunit;

public class PumpTests
{
    /// <summary>
    /// The points lie exactly on y = 50 − 0.0005x²: at 100 that is 50 − 5 = 45, and at 200 it is 50
    /// − 20 = 30.
    /// </summary>
    static readonly List<PointF> Head = new List<PointF> { new PointF(0, 50), new PointF(100, 45), new PointF(200, 30) };

    /// <summary>
    /// Builds a dataset of the given points and degree with no pump passed, and fits it.
    /// </summary>
    static Dataset Fitted(List<PointF> points, int degree = 2)
    {
        var dataset = new Dataset("流量扬程曲线", null, degree) { Data = points };
        dataset.CurveFit();
        return dataset;
    }

    [Fact]
    public void Dataset_FitsEvaluatesAndSolvesAHeadCurve()
    {
        var dataset = Fitted(Head);

        Assert.True(dataset.IsFitted);
        // Three points fit a quadratic exactly; the coefficients come highest power first:
        // −0.0005, 0, 50.
        var coefficients = dataset.getForumNum;
        Assert.Equal(-0.0005, coefficients[0], 9);
        Assert.Equal(0, coefficients[1], 9);
        Assert.Equal(50, coefficients[2], 9);
        Assert.StartsWith("y=-0.000", dataset.getForum);
        Assert.Contains("maxX:", dataset.getForum);
        Assert.Equal(45, dataset.Evaluate(100), 6);
        // Evaluate_Solve inverts the curve, so head 45 gives flow 100.
        Assert.Equal(100, dataset.Evaluate_Solve(45), 6);
        // Head 51 is above the curve's top of 50 at flow 0, so no flow solves it and ErrNum is
        // returned.
        Assert.Equal(Dataset.ErrNum, dataset.Evaluate_Solve(51));
        var curve = dataset.FittedCurve;
        Assert.Equal(new PointF(0, 50), curve[0]);
        // The sampled curve starts at the first data point and has at least 800 samples.
        Assert.True(curve.Count >= 800);
        var part = dataset.FittedCurvebyRange(new DRange(0, 100));
        // Sampling only the range 0 to 100 ends near flow 100, where the head is 45.
        Assert.Equal(45, part.Last().Y, 1);

        // A refit on points over another flow range samples that range.
        dataset.Data = Head.Select(p => new PointF(p.X * 2, p.Y)).ToList();
        dataset.CurveFit();
        // Doubled flows reach 400, and the resampled curve follows that range.
        Assert.Equal(400, dataset.FittedCurve.Max(p => p.X), 0);
    }

    [Fact]
    public void Dataset_SolvesCubicsAndOtherDegrees_AndNeedsThreePoints()
    {
        // The points lie on y = 50 − 0.00001x³; at x = 100 that is 50 − 10 = 40, so solving for 40
        // gives 100.
        var cubic = Fitted(new[] { 0, 50, 100, 150, 200 }.Select(x => new PointF(x, 50 - 0.00001f * x * x * x)).ToList(), 3);
        Assert.Equal(100, cubic.Evaluate_Solve(40), 3);

        // The line falls 0.1 per unit of flow from 50, so head 35 is reached at flow 150.
        var line = Fitted(new List<PointF> { new PointF(0, 50), new PointF(100, 40), new PointF(200, 30) }, 1);
        Assert.Equal(150, line.Evaluate_Solve(35), 0);

        // Two points are too few for the default degree 2, so the fit fails, Evaluate gives ErrNum
        // and FittedCurve is null.
        var few = Fitted(new List<PointF> { new PointF(0, 50), new PointF(100, 40) });
        Assert.False(few.IsFitted);
        Assert.Equal(Dataset.ErrNum, few.Evaluate(10));
        Assert.Null(few.FittedCurve);
    }

    [Fact]
    public void Data_IsScaledBySpeed()
    {
        // The speed ratio is 1200/1500 = 0.8, so the Data getters give flow × 0.8 (100 → 80), head
        // × 0.64 (40 → 25.6) and power × 0.512 (10 → 5.12). The stored points stay unchanged,
        // which shows once the speed is set back to 1500.
        var pump = new PumpViewModel { 额定转速 = 1500, 当前转速 = 1200 };
        pump.HeadCurvePoints = new List<PointF> { new PointF(100, 40) };
        var power = new Dataset("流量功率曲线", pump) { Data = new List<PointF> { new PointF(100, 10) } };

        Assert.Equal(80, pump.流量扬程曲线.Data[0].X, 4);
        Assert.Equal(25.6, pump.流量扬程曲线.Data[0].Y, 4);
        Assert.Equal(80, power.Data[0].X, 4);
        Assert.Equal(5.12, power.Data[0].Y, 4);
        pump.当前转速 = 1500;
        Assert.Equal(new PointF(100, 40), pump.流量扬程曲线.Data[0]);
    }

    [Fact]
    public void CurveFit_DerivesPowerOrEfficiency_AndCopyIsIndependent()
    {
        var pump = new PumpViewModel { Name = "P" };
        pump.HeadCurvePoints = new List<PointF>(Head);
        pump.EfficCurvePoints = new List<PointF> { new PointF(0, 10), new PointF(100, 70), new PointF(200, 60) };
        // Power is derived as flow × head / efficiency / 3.6; at flow 100 that is 100 × 45 / 70 /
        // 3.6 ≈ 17.86.
        pump.CurveFit();
        Assert.True(pump.流量功率曲线.IsFitted);
        Assert.Equal(100 * 45 / 70f / 3.6f, pump.流量功率曲线.Data[1].Y, 3);

        var other = new PumpViewModel();
        other.HeadCurvePoints = new List<PointF>(Head);
        // With power given, efficiency is derived as flow × head / power / 3.6: 100 × 45 / 20 /
        // 3.6 = 62.5.
        other.流量功率曲线.Data = new List<PointF> { new PointF(0, 10), new PointF(100, 20), new PointF(200, 25) };
        other.CurveFit();
        Assert.True(other.流量效率曲线.IsFitted);
        Assert.Equal(100 * 45 / 20f / 3.6f, other.流量效率曲线.Data[1].Y, 3);

        // Copy gives the copy its own point list, since changing the copy's first point leaves the
        // original at 50; the copy keeps the fit and the range.
        var copy = pump.Copy();
        copy.HeadCurvePoints[0] = new PointF(0, 99);
        Assert.Equal(50, pump.HeadCurvePoints[0].Y);
        Assert.True(copy.流量扬程曲线.IsFitted);
        Assert.Equal(45, copy.流量扬程曲线.Evaluate(100), 4);
        Assert.Equal(pump.流量扬程曲线.range_X.Max, copy.流量扬程曲线.range_X.Max);
    }

    [Fact]
    public void ShowInGrid_ListsFlowHeadPowerAndEfficiency()
    {
        var pump = new PumpViewModel();
        pump.HeadCurvePoints = new List<PointF>(Head);
        pump.EfficCurvePoints = new List<PointF> { new PointF(0, 10), new PointF(100, 70), new PointF(200, 60) };
        pump.CurveFit();
        // With AllowUserToAddRows off, Rows.Count counts only the data rows.
        var grid = new DataGridView { AllowUserToAddRows = false, ColumnCount = 4 };

        pump.ShowInGrid(grid);

        Assert.Equal(3, grid.Rows.Count);
        // Row 1 holds the point at flow 100: flow, head, power rounded to two decimals, and
        // efficiency.
        Assert.Equal(new object[] { 100.0, 45.0, Math.Round(100 * 45 / 70.0 / 3.6, 2), 70.0 }, grid.Rows[1].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
    }

    [Fact]
    public void AddCurve_PutsSeriesAndAxesOnTheChart()
    {
        var pump = new PumpViewModel { Name = "P", factoryName = "F" };
        pump.HeadCurvePoints = new List<PointF>(Head);
        pump.EfficCurvePoints = new List<PointF> { new PointF(0, 10), new PointF(100, 70), new PointF(200, 60) };
        pump.CurveFit();
        // A set Y range should become the main Y axis limits, checked below.
        pump.流量扬程曲线.range_Y = new DRange(20, 60);
        var chart = NewChart();

        pump.AddCurve(chart);

        var names = chart.Series.Select(s => s.Name).ToList();
        // The series are the raw head points plus one fitted series per curve, named after the
        // factory, the pump and the curve.
        Assert.Equal(new[] { "流量扬程曲线点", "F_P_流量扬程曲线", "F_P_流量功率曲线", "F_P_流量效率曲线" }.OrderBy(n => n), names.OrderBy(n => n));
        Assert.Equal(3, chart.Series.First().Points.Count);
        var effic = chart.Series.Single(s => s.Name == "F_P_流量效率曲线");
        // Efficiency is drawn in the third area on its secondary Y axis; the overlay area stays
        // hidden.
        Assert.Equal(chart.ChartAreas[2].Name, effic.ChartArea);
        Assert.Equal(AxisType.Secondary, effic.YAxisType);
        Assert.True(effic.Points.Count > 0);
        Assert.False(chart.ChartAreas[1].Visible);
        Assert.True(chart.ChartAreas[2].Visible);
        Assert.Equal((0.0, 200.0), (chart.ChartAreas[0].AxisX.Minimum, chart.ChartAreas[0].AxisX.Maximum));
        Assert.Equal(192, chart.ChartAreas[2].AxisX.Crossing, 6);
        Assert.Equal((20.0, 60.0), (chart.ChartAreas[0].AxisY.Minimum, chart.ChartAreas[0].AxisY.Maximum));
        Assert.Equal((0.0, 500.0), (chart.ChartAreas[0].AxisY2.Minimum, chart.ChartAreas[0].AxisY2.Maximum));
        Assert.Equal((0.0, 100.0), (chart.ChartAreas[2].AxisY2.Minimum, chart.ChartAreas[2].AxisY2.Maximum));

        // The first chart has only its main area; the overlay areas are made for efficiency.
        var first = new Chart();
        first.ChartAreas.Add("ChartArea1");
        pump.AddCurve(first);
        // A chart that starts with only its main area ends with three.
        Assert.Equal(3, first.ChartAreas.Count);

        var single = NewChart();
        // Only the head curve over 0 to 100 gives one series that ends near 45, and the X axis is
        // set to that range.
        pump.AddCurve(single, "流量扬程曲线", true, new DRange(0, 100));
        Assert.Equal(45, single.Series.Single().Points.Last().YValues[0], 1);
        Assert.Equal((0.0, 100.0), (single.ChartAreas[0].AxisX.Minimum, single.ChartAreas[0].AxisX.Maximum));
    }

    [Fact]
    public void AddCurve_OfAnEmptyPump_ShowsPlaceholders()
    {
        var pump = new PumpViewModel();
        // A pump with no points still goes through ShowInGrid without error.
        pump.ShowInGrid(new DataGridView { ColumnCount = 4 });
        var chart = NewChart();

        pump.AddCurve(chart);

        var series = chart.Series.Single();
        // The single series holds two placeholder points at negative flows, below the axis minimum
        // of 0.
        Assert.Equal(new[] { -2.0, -1.0 }, series.Points.Select(p => p.XValue));
        Assert.Equal((0.0, 3000.0), (chart.ChartAreas[0].AxisX.Minimum, chart.ChartAreas[0].AxisX.Maximum));
        Assert.Equal((0.0, 50.0), (chart.ChartAreas[0].AxisY.Minimum, chart.ChartAreas[0].AxisY.Maximum));
    }

    [Fact]
    public void FactoryList_SavesWithABackupAndLoadsFitted()
    {
        var list = new FactoryList();
        list.AddFactory("一厂", MapViewEnum.FactoryType.泵站);
        var pump = list.AddPump(list.Factories[0], "1#", PumpType.变频泵);
        pump.额定流量 = 150;
        pump.当前转速 = 1450;
        pump.HeadCurvePoints = new List<PointF>(Head);
        pump.EfficCurvePoints = new List<PointF> { new PointF(0, 10), new PointF(100, 70), new PointF(200, 60) };
        pump.CurveFit();
        // Backups go to a bak folder under the current directory, so a unique name keeps the count
        // of backups to this test's own file.
        var name = $"stations_{Guid.NewGuid():N}.txt";
        var path = Path.Combine(TestFiles.NewFolder(), name);

        list.Save(path);
        list.Save(path);

        // Only the second save finds an earlier file, so exactly one backup matches the name.
        Assert.Single(Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(), "bak"), name + "_bak_*"));
        var back = new FactoryList();
        back.Load(path);
        var factory = back.Factories.Single();
        Assert.Equal(("一厂", MapViewEnum.FactoryType.泵站), (factory.Name, factory.Type));
        var loaded = factory.Pumps.Single();
        Assert.Equal(("1#", PumpType.变频泵, 150.0, 1450.0), (loaded.Name, loaded.Type, loaded.额定流量, loaded.当前转速));
        Assert.Equal(Head, loaded.HeadCurvePoints);
        // Loading refits all three curves.
        Assert.True(loaded.流量扬程曲线.IsFitted && loaded.流量功率曲线.IsFitted && loaded.流量效率曲线.IsFitted);
        Assert.Equal(pump.流量扬程曲线.range_X.Max, loaded.流量扬程曲线.range_X.Max, 4);

        // A missing file throws an Exception whose message is 文件不存在.
        var error = Assert.Throws<Exception>(() => new FactoryList().Load(Path.Combine(TestFiles.NewFolder(), "none.txt")));
        Assert.Equal("文件不存在", error.Message);
    }

    /// <summary>
    /// Builds a chart with the three areas that AddCurve uses.
    /// </summary>
    static Chart NewChart()
    {
        var chart = new Chart();
        chart.ChartAreas.Add("ChartArea1");
        chart.ChartAreas.Add("Overlay");
        chart.ChartAreas.Add("Axis");
        return chart;
    }
}
