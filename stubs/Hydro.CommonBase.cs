// Stand-in for Hydro.CommonBase, the maker's shared utilities, which cannot be had here. It holds
// only the members that Hydro.MapView calls: value ranges, a dictionary with a dynamic indexer,
// the optimiser's parameter types, the config path, polynomial roots and a file copy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;

namespace Hydro.CommonBase
{
    /// <summary>
    /// A closed range of values. A range with a NaN end, or with Min above Max, is not valid.
    /// </summary>
    [Serializable]
    public class DRange
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public DRange()
        {
        }

        public DRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public bool isValid
        {
            get { return !double.IsNaN(Min) && !double.IsNaN(Max) && Min <= Max; }
        }

        /// <summary>
        /// The smallest range holding both; a null side is left out.
        /// </summary>
        public static DRange Union(DRange a, DRange b)
        {
            if (a == null) return b == null ? null : new DRange(b.Min, b.Max);
            if (b == null) return new DRange(a.Min, a.Max);
            return new DRange(Math.Min(a.Min, b.Min), Math.Max(a.Max, b.Max));
        }

        public override string ToString()
        {
            return $"{Min}~{Max}";
        }
    }

    /// <summary>
    /// A dictionary whose indexer is typed dynamic, so values read from it can be compared and
    /// converted by their run-time type.
    /// </summary>
    [Serializable]
    public class dict<K, V> : Dictionary<K, V>
    {
        public dict()
        {
        }

        protected dict(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public bool Contains(K key)
        {
            return ContainsKey(key);
        }

        public new dynamic this[K key]
        {
            get { return base[key]; }
            set { base[key] = (V)value; }
        }
    }

    [Serializable]
    public class TimePoint
    {
        public string Key { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// Parameters handed to the optimiser: the values asked for, the measured values, and the
    /// imported variable sets and variables.
    /// </summary>
    [Serializable]
    public class WdnmoParam
    {
        public List<TimePoint> ResultPoints { get; set; } = new List<TimePoint>();
        public List<TimePoint> ScadaPoints { get; set; } = new List<TimePoint>();
        public List<vSet> VarSets_Import { get; set; } = new List<vSet>();
        public List<variable> Vars_Import { get; set; } = new List<variable>();
    }

    /// <summary>
    /// A named set of model objects.
    /// </summary>
    [Serializable]
    public class vSet
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string IndicatorType { get; set; }
        public string ObjectType { get; set; }
        public string defaultExpress { get; set; }
        public bool isNode { get; set; }
        public List<string> IDs { get; set; } = new List<string>();
    }

    /// <summary>
    /// A variable of the optimiser; modelObjectID names the set it acts on as "{|set name|}".
    /// </summary>
    [Serializable]
    public class variable
    {
        /// <summary>
        /// The real library's use of this number is unknown; the stand-in needs none.
        /// </summary>
        public variable(int count)
        {
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public string expressString { get; set; }
        public string IndicatorType { get; set; }
        public string logicType { get; set; }
        public string modelObjectID { get; set; }
        public string expressType { get; set; }
    }

    public static class GlobalPath
    {
        /// <summary>
        /// The folder of the engine's config files, ending with a separator.
        /// </summary>
        public static string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config") + Path.DirectorySeparatorChar;
    }

    public static class MathSolver
    {
        /// <summary>
        /// Real roots of a·x² + b·x + c, or null when there is none.
        /// </summary>
        public static double[] Solve(double a, double b, double c)
        {
            if (a == 0)
                return b == 0 ? null : new[] { -c / b };
            var roots = MathNet.Numerics.FindRoots.Quadratic(c, b, a);
            return Real(roots.Item1, roots.Item2);
        }

        /// <summary>
        /// Real roots of a·x³ + b·x² + c·x + d, or null when there is none.
        /// </summary>
        public static double[] Solve(double a, double b, double c, double d)
        {
            if (a == 0)
                return Solve(b, c, d);
            var roots = MathNet.Numerics.FindRoots.Cubic(d, c, b, a);
            return Real(roots.Item1, roots.Item2, roots.Item3);
        }

        private static double[] Real(params Complex[] roots)
        {
            var real = roots.Where(r => Math.Abs(r.Imaginary) <= 1e-9 * Math.Max(1, r.Magnitude) && !double.IsNaN(r.Real) && !double.IsInfinity(r.Real))
                .Select(r => r.Real).ToArray();
            return real.Length == 0 ? null : real;
        }
    }

    public static class FileCopy
    {
        /// <summary>
        /// Copies the file when the source exists; a missing source copies nothing.
        /// </summary>
        public static void Copy(string source, string destination, bool overwrite)
        {
            if (File.Exists(source))
                File.Copy(source, destination, overwrite);
        }
    }
}
