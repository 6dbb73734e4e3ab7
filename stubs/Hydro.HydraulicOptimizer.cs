// Stand-in for Hydro.HydraulicOptimizer, the maker's optimiser engine, which cannot be had here.
// It is a steady-state hydraulic solver of the INP file it is handed, by the global gradient
// method, with no genetic optimisation. Units are those of the project: flow and demand m³/h,
// diameter mm, length m, head m. Pipes lose head by Hazen-Williams plus their minor loss, a GPV
// follows its headloss curve and other valves are open links, pumps gain head from their HEAD
// curve at their SPEED by the affinity laws, and emitters draw coefficient·√pressure. Where the
// parameters hold water-distribution variables, each variable's demand is shared evenly among the
// meters of its set.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Hydro.CommonBase;
using Hydro.Inp;
using MathNet.Numerics.LinearAlgebra;

namespace Hydro.HydraulicOptimizer
{
    public class GeneticParams
    {
        /// <summary>
        /// The stand-in runs no genetic optimisation, so it reads nothing from these parameters.
        /// </summary>
        public GeneticParams(int seed)
        {
        }
    }

    /// <summary>
    /// An optimisation result: the variables' values and the objective function's value.
    /// </summary>
    public class Result
    {
        public double[] arrayTryValue { get; set; }
        public double ObjFunctionValue { get; set; }
    }

    public enum SetTypeEnum
    {
        Head
    }

    /// <summary>
    /// A value set on one model object before a calculation.
    /// </summary>
    public class SetVar
    {
        public SetVar(string id, bool enabled, int setType, float value)
        {
            ID = id;
            Enabled = enabled;
            SetType = setType;
            Value = value;
        }

        public string ID { get; set; }
        public bool Enabled { get; set; }
        public int SetType { get; set; }
        public float Value { get; set; }
    }

    public class calcParam
    {
        /// <summary>
        /// The values of the imported variables, in their order.
        /// </summary>
        public double[] vars { get; set; }
        public List<SetVar> setVars { get; set; }
    }

    public class WDNModelOptimizer
    {
        private const double Gravity = 9.81;
        private const double MinGradient = 1e-6;
        private const double ClosedResistance = 1e8;
        private const int MaxSteps = 200;

        private Action<object> _onFinish;
        private Action<object> _onError;
        private WdnmoParam _param;
        private NetworkModel _model;

        public WDNModelOptimizer(GeneticParams geneticParams)
        {
        }

        /// <summary>
        /// Reads the model from inpPath and keeps the callbacks and parameters. Returns null when
        /// the model is ready, else the reason. The config file holds the real engine's own
        /// settings; the stand-in has none to read, and no progress to report.
        /// </summary>
        public string Init(string configPath, string inpPath, Action<object> onFinish, Action<object> onError, Action<object> onProgress, WdnmoParam param, bool optimize, bool saveLog)
        {
            _onFinish = onFinish;
            _onError = onError;
            _param = param;
            if (inpPath == null || !File.Exists(inpPath))
                return $"INP文件不存在：{inpPath}";
            _model = NetworkModel.Read(inpPath, out string reason);
            return reason;
        }

        /// <summary>
        /// Solves the model and fills param's result points, then calls onFinish with param; a
        /// failed solve calls onError with the reason instead. Both are called before it returns.
        /// </summary>
        public string Run(WdnmoParam param, bool optimize, int times)
        {
            string reason = Solve(param, null, null);
            if (reason != null)
            {
                _onError?.Invoke(reason);
                return reason;
            }
            _onFinish?.Invoke(param);
            return null;
        }

        /// <summary>
        /// Solves the model read by Init with calcParam's set values and variable values, fills
        /// param's result points and returns param.
        /// </summary>
        public WdnmoParam CalcbyResult(calcParam calcParam, WdnmoParam param)
        {
            string reason = Solve(param, calcParam.vars, calcParam.setVars);
            if (reason != null)
                throw new Exception(reason);
            return param;
        }

        public void Close()
        {
        }

        private string Solve(WdnmoParam resultParam, double[] vars, List<SetVar> setVars)
        {
            if (_model == null)
                return "模型未初始化";
            var nodes = _model.Nodes;
            var demands = nodes.Select(n => n.Demand).ToArray();
            var heads = nodes.Select(n => n.Head).ToArray();
            ApplyParam(_param ?? resultParam, vars, demands, heads);
            setVars?.ForEach(s =>
            {
                if (s.Enabled && s.SetType == (int)SetTypeEnum.Head && _model.Index.TryGetValue(s.ID, out int i) && nodes[i].IsFixed)
                    heads[i] = s.Value;
            });

            // Emitters become links from their junction to a fixed node at its elevation.
            var links = new List<LinkModel>(_model.Links);
            var fixedHeads = new List<double>(heads);
            foreach (var n in nodes.Where(n => n.Emitter > 0))
            {
                links.Add(new LinkModel { Kind = LinkKind.Emitter, From = n.Number, To = fixedHeads.Count, Emitter = n.Emitter });
                fixedHeads.Add(n.Elev);
            }
            bool IsFixed(int node) => node >= nodes.Count || nodes[node].IsFixed;

            // Unknown heads are those of the junctions, numbered in their own order.
            var unknown = new int[nodes.Count];
            int count = 0;
            for (int i = 0; i < nodes.Count; i++)
                unknown[i] = nodes[i].IsFixed ? -1 : count++;

            var flows = links.Select(l => l.InitialFlow()).ToArray();
            var head = fixedHeads.ToArray();
            bool converged = false;
            for (int step = 0; step < MaxSteps && !converged; step++)
            {
                var A = Matrix<double>.Build.Dense(Math.Max(count, 1), Math.Max(count, 1));
                var F = Vector<double>.Build.Dense(Math.Max(count, 1));
                var p = new double[links.Count];
                var y = new double[links.Count];
                for (int n = 0; n < nodes.Count; n++)
                    if (unknown[n] >= 0)
                        F[unknown[n]] -= demands[n] / 3600;
                for (int k = 0; k < links.Count; k++)
                {
                    links[k].Evaluate(flows[k], out double h, out double g);
                    p[k] = 1 / g;
                    y[k] = p[k] * h;
                    int i = links[k].From, j = links[k].To;
                    if (!IsFixed(i))
                    {
                        int a = unknown[i];
                        A[a, a] += p[k];
                        F[a] -= flows[k] - y[k];
                        if (IsFixed(j)) F[a] += p[k] * head[j]; else A[a, unknown[j]] -= p[k];
                    }
                    if (!IsFixed(j))
                    {
                        int b = unknown[j];
                        A[b, b] += p[k];
                        F[b] += flows[k] - y[k];
                        if (IsFixed(i)) F[b] += p[k] * head[i]; else A[b, unknown[i]] -= p[k];
                    }
                }
                if (count > 0)
                {
                    var H = A.Solve(F);
                    for (int n = 0; n < nodes.Count; n++)
                        if (unknown[n] >= 0)
                            head[n] = H[unknown[n]];
                }
                if (head.Any(v => double.IsNaN(v) || double.IsInfinity(v)))
                    return "计算失败：管网不连通或参数无效";

                double change = 0, total = 0;
                for (int k = 0; k < links.Count; k++)
                {
                    double q = flows[k] - y[k] + p[k] * (head[links[k].From] - head[links[k].To]);
                    change += Math.Abs(q - flows[k]);
                    total += Math.Abs(q);
                    flows[k] = q;
                }
                if (double.IsNaN(change))
                    return "计算失败：管网不连通或参数无效";
                converged = change <= 1e-6 * total;
            }
            if (!converged)
                return $"计算不收敛：{MaxSteps}步内流量未稳定";

            // Demand drawn: a junction's own demand and its emitter's outflow; a fixed node's net
            // inflow, negative where it supplies the network.
            var drawn = new double[nodes.Count];
            for (int n = 0; n < nodes.Count; n++)
                drawn[n] = nodes[n].IsFixed ? 0 : demands[n];
            for (int k = 0; k < links.Count; k++)
            {
                double q = links[k].Closed ? 0 : flows[k] * 3600;
                if (links[k].Kind == LinkKind.Emitter)
                    drawn[links[k].From] += q;
                else
                {
                    if (IsFixed(links[k].From)) drawn[links[k].From] -= q;
                    if (IsFixed(links[k].To)) drawn[links[k].To] += q;
                }
            }

            var values = new Dictionary<string, double>();
            for (int n = 0; n < nodes.Count; n++)
            {
                values["Press_" + nodes[n].ID] = nodes[n].IsReservoir ? 0 : head[n] - nodes[n].Elev;
                values["Head_" + nodes[n].ID] = head[n];
                values["Demand_" + nodes[n].ID] = drawn[n];
            }
            for (int k = 0; k < _model.Links.Count; k++)
            {
                var l = links[k];
                double q = l.Closed ? 0 : flows[k];
                values["Flow_" + l.ID] = q * 3600;
                values["Velocity_" + l.ID] = l.Kind == LinkKind.Pump || l.Diameter <= 0 ? 0 : Math.Abs(q) / l.Area;
                // A pump reports the signed head difference (its negative is the lift); a pipe
                // or valve the size of its loss, a closed link none.
                double loss = head[l.From] - head[l.To];
                values["Headloss_" + l.ID] = l.Kind == LinkKind.Pump ? loss : l.Closed ? 0 : Math.Abs(loss);
            }
            resultParam.ResultPoints.ForEach(r =>
            {
                if (r.Key != null && values.TryGetValue(r.Key, out double v))
                    r.Value = v;
            });
            return null;
        }

        /// <summary>
        /// Shares each water-distribution variable's demand evenly among the meters of its set,
        /// the variable's value from vars when given, else the number before ":" in its
        /// expression; an "initPress" measured point sets the head of every reservoir.
        /// </summary>
        private void ApplyParam(WdnmoParam param, double[] vars, double[] demands, double[] heads)
        {
            if (param == null)
                return;
            var initPress = param.ScadaPoints?.Find(s => s.Key == "initPress");
            if (initPress != null)
                for (int n = 0; n < heads.Length; n++)
                    if (_model.Nodes[n].IsReservoir)
                        heads[n] = initPress.Value;
            if (param.Vars_Import == null)
                return;
            for (int v = 0; v < param.Vars_Import.Count; v++)
            {
                var variable = param.Vars_Import[v];
                if (variable.logicType != "水量分配")
                    continue;
                double demand;
                if (vars != null && v < vars.Length)
                    demand = vars[v];
                else if (!double.TryParse((variable.expressString ?? "").Split(':')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out demand))
                    continue;
                string setName = (variable.modelObjectID ?? "").Replace("{|", "").Replace("|}", "");
                var set = param.VarSets_Import?.Find(s => s.Name == setName);
                if (set == null || set.IDs == null || set.IDs.Count == 0)
                    continue;
                foreach (var id in set.IDs)
                    if (_model.Index.TryGetValue(id, out int n) && !_model.Nodes[n].IsFixed)
                        demands[n] = demand / set.IDs.Count;
            }
        }

        private enum LinkKind
        {
            Pipe,
            Valve,
            Pump,
            Emitter
        }

        private class NodeModel
        {
            public int Number;
            public string ID;
            public double Elev;
            public double Demand;
            public double Emitter;
            public double Head;
            public bool IsFixed;
            public bool IsReservoir;
        }

        private class LinkModel
        {
            public string ID;
            public LinkKind Kind;
            public int From;
            public int To;
            public double Length;
            public double Diameter;
            public double Roughness;
            public double MinorLoss;
            public bool Closed;
            public double Speed = 1;
            public double Emitter;
            /// <summary>
            /// A GPV's headloss curve (flow m³/h, headloss m), sorted by flow.
            /// </summary>
            public List<PointF> HeadlossCurve;
            /// <summary>
            /// A pump's head curve as polynomial coefficients, constant first (flow m³/h, head m).
            /// </summary>
            public double[] HeadCurve;

            public double Area => Math.PI * Math.Pow(Diameter / 1000, 2) / 4;

            public double InitialFlow()
            {
                if (Closed) return 0;
                if (Kind == LinkKind.Emitter) return Emitter / 3600;
                if (Kind == LinkKind.Pump) return 0.01 * Speed;
                return Diameter > 0 ? Area : 0.01;
            }

            /// <summary>
            /// Headloss h from From to To at flow q (m³/s), and its gradient g = dh/dq, kept
            /// above a small floor so that a link with no loss still joins the equations.
            /// </summary>
            public void Evaluate(double q, out double h, out double g)
            {
                if (Closed)
                {
                    h = ClosedResistance * q;
                    g = ClosedResistance;
                    return;
                }
                double aq = Math.Abs(q);
                double m = Diameter > 0 ? MinorLoss / (2 * Gravity * Area * Area) : 0;
                h = m * aq * q;
                g = 2 * m * aq;
                switch (Kind)
                {
                    case LinkKind.Pipe:
                        {
                            double r = 10.67 * Length / (Math.Pow(Roughness, 1.852) * Math.Pow(Diameter / 1000, 4.87));
                            h += r * Math.Pow(aq, 0.852) * q;
                            g += 1.852 * r * Math.Pow(aq, 0.852);
                            break;
                        }
                    case LinkKind.Valve:
                        if (HeadlossCurve != null)
                        {
                            Interpolate(HeadlossCurve, aq * 3600, out double loss, out double slope);
                            h += Math.Sign(q) * loss;
                            g += slope * 3600;
                        }
                        break;
                    case LinkKind.Pump:
                        {
                            // h = -s²·H(q/s) with q in m³/h.
                            double x = q * 3600 / Speed, head = 0, dhead = 0;
                            for (int i = 0; i < HeadCurve.Length; i++)
                            {
                                head += HeadCurve[i] * Math.Pow(x, i);
                                if (i > 0) dhead += i * HeadCurve[i] * Math.Pow(x, i - 1);
                            }
                            h = -Speed * Speed * head;
                            g = -3600 * Speed * dhead;
                            break;
                        }
                    case LinkKind.Emitter:
                        {
                            double c = 3600 / Emitter;
                            h = c * c * aq * q;
                            g = 2 * c * c * aq;
                            break;
                        }
                }
                g = Math.Max(g, MinGradient);
            }

            private static void Interpolate(List<PointF> curve, double x, out double y, out double slope)
            {
                if (curve.Count == 1)
                {
                    y = curve[0].Y;
                    slope = 0;
                    return;
                }
                int i = 1;
                while (i < curve.Count - 1 && curve[i].X < x)
                    i++;
                var a = curve[i - 1];
                var b = curve[i];
                slope = b.X == a.X ? 0 : (b.Y - a.Y) / (b.X - a.X);
                y = a.Y + slope * (x - a.X);
            }
        }

        private class NetworkModel
        {
            public List<NodeModel> Nodes = new List<NodeModel>();
            public List<LinkModel> Links = new List<LinkModel>();
            public Dictionary<string, int> Index = new Dictionary<string, int>();

            /// <summary>
            /// Reads the sections of an INP file; text after ";" is a comment. The reason is null
            /// when the model is sound.
            /// </summary>
            public static NetworkModel Read(string path, out string reason)
            {
                var model = new NetworkModel();
                var curves = new Dictionary<string, List<PointF>>();
                var emitters = new List<Parts>();
                var statuses = new List<Parts>();
                var linkRows = new List<(string section, Parts parts)>();
                string section = "";
                foreach (var line in File.ReadAllLines(path))
                {
                    var text = line.Trim();
                    if (text.StartsWith("["))
                    {
                        section = text.Trim('[', ']').ToUpper();
                        continue;
                    }
                    var parts = new Parts(text);
                    if (parts.Length == 0)
                        continue;
                    switch (section)
                    {
                        case "JUNCTIONS":
                            model.AddNode(new NodeModel { ID = parts[0], Elev = parts.ToFloat(1), Demand = parts.ToFloat(2) });
                            break;
                        case "RESERVOIRS":
                            model.AddNode(new NodeModel { ID = parts[0], Head = parts.ToFloat(1), Elev = parts.ToFloat(1), IsFixed = true, IsReservoir = true });
                            break;
                        case "TANKS":
                            model.AddNode(new NodeModel { ID = parts[0], Elev = parts.ToFloat(1), Head = parts.ToFloat(1) + parts.ToFloat(2), IsFixed = true });
                            break;
                        case "PIPES":
                        case "VALVES":
                        case "PUMPS":
                            linkRows.Add((section, parts));
                            break;
                        case "CURVES":
                            if (!curves.ContainsKey(parts[0]))
                                curves[parts[0]] = new List<PointF>();
                            curves[parts[0]].Add(new PointF(parts.ToFloat(1), parts.ToFloat(2)));
                            break;
                        case "EMITTERS":
                            emitters.Add(parts);
                            break;
                        case "STATUS":
                            statuses.Add(parts);
                            break;
                    }
                }

                foreach (var (kind, parts) in linkRows)
                {
                    var link = new LinkModel { ID = parts[0] };
                    foreach (var end in new[] { parts[1], parts[2] })
                    {
                        if (end == null || !model.Index.ContainsKey(end))
                        {
                            reason = $"管段{link.ID}的节点{end}不存在";
                            return null;
                        }
                    }
                    link.From = model.Index[parts[1]];
                    link.To = model.Index[parts[2]];
                    if (kind == "PIPES")
                    {
                        link.Kind = LinkKind.Pipe;
                        link.Length = parts.ToFloat(3);
                        link.Diameter = parts.ToFloat(4);
                        link.Roughness = parts.ToFloat(5);
                        link.MinorLoss = parts.ToFloat(6);
                        link.Closed = string.Equals(parts[7], "CLOSED", StringComparison.OrdinalIgnoreCase);
                    }
                    else if (kind == "VALVES")
                    {
                        link.Kind = LinkKind.Valve;
                        link.Diameter = parts.ToFloat(3);
                        link.MinorLoss = parts.ToFloat(6);
                        if (string.Equals(parts[4], "GPV", StringComparison.OrdinalIgnoreCase) && parts[5] != null && curves.ContainsKey(parts[5]))
                            link.HeadlossCurve = curves[parts[5]].OrderBy(c => c.X).ToList();
                    }
                    else
                    {
                        link.Kind = LinkKind.Pump;
                        List<PointF> points = null;
                        for (int i = 3; parts[i] != null; i += 2)
                        {
                            if (string.Equals(parts[i], "HEAD", StringComparison.OrdinalIgnoreCase) && parts[i + 1] != null)
                                curves.TryGetValue(parts[i + 1], out points);
                            else if (string.Equals(parts[i], "SPEED", StringComparison.OrdinalIgnoreCase))
                                link.Speed = parts.ToFloat(i + 1, 1);
                        }
                        if (points == null || points.Count == 0)
                        {
                            reason = $"水泵{link.ID}没有扬程曲线";
                            return null;
                        }
                        link.HeadCurve = FitHeadCurve(points);
                        link.Closed = link.Speed <= 0;
                    }
                    model.Links.Add(link);
                }

                foreach (var parts in emitters)
                    if (model.Index.TryGetValue(parts[0], out int n))
                        model.Nodes[n].Emitter = parts.ToFloat(1);
                foreach (var parts in statuses)
                {
                    var link = model.Links.Find(l => l.ID == parts[0]);
                    if (link != null && parts[1] != null)
                    {
                        if (string.Equals(parts[1], "CLOSED", StringComparison.OrdinalIgnoreCase))
                            link.Closed = true;
                        else if (string.Equals(parts[1], "OPEN", StringComparison.OrdinalIgnoreCase))
                            link.Closed = false;
                    }
                }

                reason = model.Nodes.Any(n => n.IsFixed) ? null : "管网中没有水库或水池";
                return reason == null ? model : null;
            }

            private void AddNode(NodeModel node)
            {
                node.Number = Nodes.Count;
                Index[node.ID] = node.Number;
                Nodes.Add(node);
            }

            /// <summary>
            /// A head curve as a polynomial: one point (q0, h0) gives h0·(4/3 − (q/q0)²/3), which
            /// is h0 at q0; more points are fitted by least squares, of degree 2 at most.
            /// </summary>
            private static double[] FitHeadCurve(List<PointF> points)
            {
                var distinct = points.GroupBy(p => p.X).Select(g => g.First()).ToList();
                if (distinct.Count == 1)
                {
                    double q0 = distinct[0].X, h0 = distinct[0].Y;
                    return q0 == 0 ? new[] { h0 } : new[] { 4 * h0 / 3, 0, -h0 / (3 * q0 * q0) };
                }
                int degree = Math.Min(2, distinct.Count - 1);
                return MathNet.Numerics.Fit.Polynomial(distinct.Select(p => (double)p.X).ToArray(), distinct.Select(p => (double)p.Y).ToArray(), degree);
            }
        }
    }
}
