/*
 * Holds the sample points of one pump curve, named by one of the strings in listString, and fits a
 * polynomial to them with MathNet's Fit.Polynomial. Data scales the stored points to the owning
 * pump's current speed, and for the efficiency curve derives its points from the pump's head and
 * power datasets. CurveFit fits those points and records their x range, and Evaluate,
 * Evaluate_Solve and FittedCurve then read the coefficients. IsFitted is cleared by assigning Data
 * or changing degree, so CurveFit must run again after either.
 */
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Hydro.CommonBase;
using System.Numerics;
/// <summary>
/// 曲线拟合
/// </summary>

namespace Hydro.MapView
{


    [Serializable]
    public class Dataset
    {
        
        public List<double> ForumParams;
        [Newtonsoft.Json.JsonIgnore]
        public DenseVector coefficients;
        /// <summary>
        /// 曲线集合
        /// </summary>
        [NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        public PumpViewModel pump;

        /// <summary>
        /// Raw points as loaded or assigned; unlike Data, they are never speed-scaled.
        /// </summary>
        public List<PointF> _data = new List<PointF>();

        /// <summary>
        /// 最小值最大值
        /// </summary>
        public DRange range_X;
        public DRange range_Y;
        /// <summary>
        /// Set only by CurveFit after a fit; cleared when Data is assigned, when degree changes, or
        /// when CurveFit finds too few points.
        /// </summary>
        public bool IsFitted;
        private int _degree = 2;
        public Dataset(string name, PumpViewModel pump = null, int Degree = 2)
        {
            this.Name = name;
            this.pump = pump;
            this.degree = Degree;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach (var p in _data)
            {
                builder.AppendLine(string.Format("{0}\t{1}\t{2}", Name, p.X, p.Y));
            }
            return builder.ToString();
        }

        public Color Color
        {
            get
            {
                switch (Name)
                {
                    case "流量扬程曲线":
                        return Color.Blue;
                    case "流量功率曲线":
                        return Color.Orange;
                    case "流量效率曲线":
                        return Color.Red;
                    default:
                        return Color.Blue; // 流量扬程曲线
                }
            }
        }
        public string Name { get; set; }

        /// <summary>
        /// 根据转速 获取曲线数据
        /// <tag id="sys:gdzs:1" hazard="NullPointerException,ArithmeticException,IndexOutOfBoundsException"></tag>
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<PointF> Data
        {
            /// <tag parentId="sys:gdzs:1">
            /// 1、当pump为空时返回_data
            /// </tag>
            get
            {
                // Without a pump or with a zero rated speed there is no ratio to apply, and at or
                // above rated speed the stored points come back unchanged; only slower speeds
                // rescale.
                if (this.pump == null || pump.额定转速 == 0)
                {
                    return this._data;
                }
                float ratio = (float)pump.当前转速 / (float)pump.额定转速;
                if (ratio >= 1) return this._data;
                switch (Name)
                {
                    case "流量扬程曲线":
                        // PointF is a struct, so the lambda scales a copy and _data keeps its
                        // rated values. Flow scales by the speed ratio and head by its square: at
                        // ratio 0.5 a point (100, 40) becomes (50, 10).
                        return _data.Select(p => {
                            p.X *= ratio;
                            p.Y *= ratio * ratio;
                            return p;
                        }).ToList();
                    case "流量功率曲线":
                        // Power scales by the cube of the ratio, so at 0.5 the point (100, 8)
                        // becomes (50, 1).
                        return _data.Select(p => {
                            p.X *= ratio;
                            p.Y *= ratio * ratio * ratio;
                            return p;
                        }).ToList();
                    case "流量效率曲线":
                        /// <tag parentId="sys:gdzs:1">
                        /// 2、当pump的流量扬程曲线、流量功率曲线不存在或未拟合时返回_data
                        /// </tag>
                        pump.Datasets.TryGetValue("流量扬程曲线", out Dataset head); pump.Datasets.TryGetValue("流量功率曲线", out Dataset Pw);
                        // Both source curves are read through their own Data getters, so any speed
                        // scaling those apply is already included, and both must be fitted for
                        // this curve to be derived.
                        if (head == null || Pw == null || !head.IsFitted || !Pw.IsFitted || head.Data.Count != Pw.Data.Count) return _data;
                        /// <tag parentId="sys:gdzs:1">
                        /// 3、因为对曲线集合，_data、head.Data、Pw.Data存在加载文件后数量不匹配的问题，仅在数量匹配情况下防止数组越界异常
                        /// </tag>
                        List<PointF> data = new List<PointF>();
                        for (var i = 0; i < head.Data.Count; i++)
                        {
                            float x = head.Data[i].X;
                            // Efficiency at each flow is x · head / power / 3.6; for x = 36, head
                            // 10 and power 2 that gives 50. This curve's own _data is not used on
                            // this path.
                            float y = (x * head.Data[i].Y / Pw.Data[i].Y / 3.6f);
                            data.Add(new PointF(x, y));
                        }
                        return data;
                    default:
                        return this._data;
                }
            }
            /// <tag parentId="sys:gdzs:1">
            /// 4、当设置曲线集合时拟合数据失效
            /// </tag>
            set
            {
                this.IsFitted = false;
                this._data = value;
            }
        }
        /// <summary>
        /// 多项式的拟合阶次
        /// </summary>
        public int degree
        {
            get { return this._degree; }
            set
            {
                // Only a real change clears the fit; setting the same degree keeps it.
                if(this._degree != value)
                {
                    this.IsFitted = false;
                }
                this._degree = value;
            }
        }
        /// <summary>
        /// Returned by the evaluating members in place of a result when the curve is not fitted or
        /// no solution is found.
        /// </summary>
        public static double ErrNum { get { return -1; } }

        public static double stepNum { get { return 800; } }

        /// <summary>
        /// Sampling step for FittedCurve: the fitted x span divided into 800 parts.
        /// </summary>
        double step { get { return (range_X.Max - range_X.Min) / stepNum; } }
        public string Legend{
            get
            {
                switch (this.Name)
                {
                    case "流量扬程曲线":
                        return "Legend1";
                    case "流量功率曲线":
                        return "Legend1";
                    case "流量效率曲线":
                        return "Legend1";
                    default:
                        return "Legend1"; // 流量扬程曲线
                }
            }
        }
        /// <summary>
        /// Only the head curve is drawn against the primary axis; power, efficiency and any other
        /// name go on the secondary one.
        /// </summary>
        public AxisType axisType // 主座标
        {
            get
            {
                if (this.Name == "流量扬程曲线")
                {
                    return AxisType.Primary;
                }
                else
                {
                    return AxisType.Secondary;
                }
            }
        }
        public void CurveFit()
        {
            // Fewer than three points leaves the curve unfitted and the old coefficients in place.
            if (!HasData) {
                IsFitted = false;
                return;
            }
            // Fits the speed-scaled points returned by Data, not _data. The coefficients come
            // lowest power first, the order Evaluate relies on: index i multiplies x^i.
            this.coefficients = (DenseVector)Fit.Polynomial(Data.Select(p => (double)p.X).ToArray(), Data.Select(p => (double)p.Y).ToArray(), degree);  // 拟合方程 g(x)
            // The x range is taken from the data on every fit, so a refit after new points samples
            // their interval.
            range_X = new DRange(double.MaxValue, double.MinValue);
            Data.ForEach(p =>
            {
                if (range_X.Min > p.X) range_X.Min = p.X;
                if (range_X.Max < p.X) range_X.Max = p.X;
            });
            IsFitted = true;
        }
        /// <summary>
        /// 获取拟合曲线上的y值
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double Evaluate(double x)
        {
            // Sums coefficients[i]·x^i; with coefficients 5, 2, −0.5 and x = 2 the result is 5 + 4
            // − 2 = 7.
            if (!IsFitted) return ErrNum;
            double result = 0d;
            for (int i = 0; i < coefficients.Count; i++)
                result += coefficients[i] * Math.Pow(x, i);
            return result;
        }
        /// <summary>
        /// 计算传入y点下的最近重复x点
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        double Solve(double y)
        {
            // Scans the sampled curve from lowest x, expecting y to fall as x grows: nearMin ends
            // as the last sample above y and nearMax as the first one below it, where the scan
            // stops.
            var points = FittedCurve.ToList();
            var nearMax = PointF.Empty; //  value 的小于y 的最近点
            var nearMin = PointF.Empty; //  value 的大于y 的最近点
            foreach (var p in points)
            {
                if (p.Y == y)
                { return p.X; }
                else if (p.Y > y)
                    nearMin = p;
                else
                {
                    nearMax = p;
                    break;
                }
            }
            // No sample below y means the curve never drops that low, so the largest sampled x is
            // returned; a first sample already below y returns the smallest x.
            if (nearMax.IsEmpty) return points[points.Count - 1].X;
            if (nearMin.IsEmpty) return points[0].X;
            var dx = nearMin.X - nearMax.X;
            var dy = (nearMin.Y - nearMax.Y) / dx;
            // Linear interpolation between the two samples: for (1, 8) and (2, 6) and y = 7, dy =
            // 2 / −1 = −2 and the result is 2 + (7 − 6) / −2 = 1.5.
            var ret = nearMax.X + (y - nearMax.Y) / dy;
            if (double.IsNaN(ret)) return ErrNum;
            return ret;
        }
        /// <summary>
        /// 参数传入流量 获取扬程; 参数传入扬程 获取流量
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double Evaluate_Solve(double y)
        {
            if (!IsFitted) return ErrNum;               // 曲线参数没接受
            if (degree == 2)                            // 二次方程可以直接解获得
            {
                // A y beyond the parabola's vertex has no real solution, so it is rejected before
                // solving.
                if (!is_Yvalue_validate(y)) return ErrNum;
                var c = this.coefficients[2];
                var b = this.coefficients[1];
                var a = this.coefficients[0] - y;
                // Coefficients go to MathSolver highest power first, with y moved into the
                // constant term so the roots are the x values where the curve equals y; the
                // largest root is returned.
                var solves = MathSolver.Solve(c, b, a);
                if (solves == null) return ErrNum;
                return solves.Max();
            }
            else if (degree == 3)
            {
                var a = this.coefficients[3];
                var b = this.coefficients[2];
                var c = this.coefficients[1];
                var v = this.coefficients[0] - y;
                // The cubic case has no vertex check and relies on a null result for no solution.
                var solves = MathSolver.Solve(a, b, c, v);
                if (solves == null) return ErrNum;
                return solves.Max();
            }
            else
            {
                // Other degrees fall back to interpolating on the sampled curve.
                return Solve(y);
            }
        }
        /// <summary>
        /// 获取多项式方程式
        /// </summary>
        public string getForum
        {
            get
            {
                // Built from the highest power down, skipping zero coefficients; for coefficients
                // 5, 2, −0.5 the text is y=-0.5x^2 + 2x + 5 maxX:2.0. The leading term keeps its
                // own sign, later terms get a plus or minus and the magnitude.
                if (this.coefficients == null) return null;
                string forum = "y=";
                for (int i = this.coefficients.Count - 1; i >= 0; i--)
                {
                    if (this.coefficients[i] != 0)
                    {
                        if (i == this.coefficients.Count - 1)
                            forum += $"{this.coefficients[i].ToString()}x^{i.ToString()}";
                        else if (i == 1)
                        {
                            if (this.coefficients[i] > 0)
                            {
                                if (forum != "")
                                    forum += $" + ";
                                forum += $"{this.coefficients[i].ToString()}x";
                            }
                            else
                            {
                                forum += $" - {(-this.coefficients[i]).ToString()}x";
                            }
                        }
                        else if (i == 0)
                        {
                            if (this.coefficients[i] > 0)
                            {
                                if (forum != "")
                                    forum += $" + ";
                                forum += $"{this.coefficients[i].ToString()}";
                            }
                            else
                            {
                                forum += $" - {(-this.coefficients[i]).ToString()}";
                            }
                        }
                        else
                            if (this.coefficients[i] > 0)
                        {
                            if (forum != "")
                                forum += $" + ";
                            forum += $"{this.coefficients[i].ToString()}x^{i.ToString()}";
                        }
                        else
                        {
                            forum += $" - {(-this.coefficients[i]).ToString()}x^{i}";
                        }
                    }
                }
                if (forum == "")
                    forum = "0";
                // Degree 2 reads coefficients[2], so this needs a fitted quadratic; the appended
                // value is the vertex x, −b / (2a), here −2 / −1 = 2.0.
                if (degree == 2)
                {
                    var a = this.coefficients[degree];
                    var b = this.coefficients[degree-1];
                    var c = this.coefficients[0];
                    var max = -b / (2*a);
                    forum += $" maxX:{max.ToString("0.0")}";
                }
                return forum;
            }
        }
        /// <summary>
        /// 获取多项式方程式的值的数组
        /// </summary>
        public double[] getForumNum
        {
            get
            {
                if (this.coefficients == null) return null;
                List<double> newArray = new List<double>();
                // Reverses the stored order, so the array starts with the highest power, as
                // getForum's text does.
                for (int i = this.coefficients.Count - 1; i >= 0; i--)
                {
                    newArray.Add(this.coefficients[i]);
                }
                return newArray.ToArray();
            }
        }
        public double YMax// y 的 极值
        {
            get
            {
                if (!IsFitted) return ErrNum;
                // Reads the top two coefficients and the constant as a, b and c of a parabola, so
                // the result is the vertex y only when degree is 2.
                double a = this.coefficients[degree];
                double b = this.coefficients[degree-1];
                double c = this.coefficients[0];
                //方程式的判别式为：△=b2-4ac。抛物线的顶点坐标为(-b/(2a),(4ac-b²)/(4a))
                double delta = b * b - 4 * a * c;
                double maxX = -b / (2 * a);     //获取y极值的x坐标
                double Max = 0;                 //Y轴的最大值
                // Both branches give the vertex y; for a = −0.5, b = 2, c = 5 it is (−10 − 4) / −2
                // = 7, the same as evaluating at x = 2.
                if (a < 0)//判断方程开口向下(前提是阶数为2)
                { 
                    Max = (4 * a * c - b * b) / (4 * a);            //抛物线则是方程的极限正负值
                }            //否则开口向上
                else
                {
                    Max = a * maxX * maxX + b * maxX + c;
                }
                return Max;
            }
        }
        /// <summary>
        /// 拟合使用的数据 y的最大值
        /// </summary>
        public double YdataMax
        {
            get
            {
                // Empty Data returns this starting value, −99999.
                double max = -99999;
                foreach (var item in this.Data)
                {
                    if(max < item.Y)
                    {
                        max = item.Y;
                    }
                }
                return max;
            }
        }
        /// <summary>
        /// 校验y值是否正确
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool is_Yvalue_validate(double y)
        {
            if (!IsFitted) return false;
            // The vertex bounds reachable y from above or below depending on the leading
            // coefficient's sign, which is why Evaluate_Solve checks here before solving a
            // quadratic.
            if (this.coefficients[degree] < 0)  // 开口向下
            {
                return y <= YMax;                // 小于判断 y <= Max
            }
            else//开口向上
            {
                return y >= YMax;// 大于判断 y >= Min
            }
        }
        /// <summary>
        /// 判断曲线是否可以拟合 可以拟合返回true,否则返回false
        /// </summary>
        public bool HasData { get { return Data.Count >= 3; } } // 可以拟合


        /// <summary>
        /// 根据拟合结果曲线生成点集合
        /// <tag date="2021/...">
        /// 修改拟合细度为800
        /// </tag>
        /// </summary>
        public List<PointF> FittedCurve
        {
            get
            {
                // Null until a first CurveFit sets range_X. Stepping by 1/800 of the span gives
                // about 801 points from range_X.Min; rounding in the repeated addition decides
                // whether range_X.Max itself is included.
                if (range_X == null) return null;
                var ret = new List<PointF>();
                for (var x = range_X.Min; x <= range_X.Max; x += step) // 800
                {
                    var y = Evaluate(x);
                    ret.Add(new PointF((float)x, (float)y));
                }
                return ret;
            }
        }
        public List<PointF> FittedCurvebyRange(DRange range)
        {
            
            var ret = new List<PointF>();
            // Without a range it copies range_X into a new DRange; a given range is sampled in 800
            // steps even where it extends past the fitted interval, since Evaluate does not limit
            // x.
            if (range == null)
            { 
                range = new DRange();
                range.Min = this.range_X.Min;
                range.Max = this.range_X.Max;

            }
            var step = (range.Max - range.Min) / stepNum; // 800
            for (var x = range.Min; x <= range.Max; x += step)
            {
                var y = Evaluate(x);
                ret.Add(new PointF((float)x, (float)y));
            }
            return ret;
        }

        /// <summary>
        /// 已有的曲线类型  
        /// </summary>
        public static List<string> listString = new List<string>() { "流量扬程曲线", "流量功率曲线", "流量效率曲线" };
    }
}
