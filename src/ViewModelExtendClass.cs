/*
 * Holds the map's model types: two small 3D vector classes, view-model subclasses whose ToString
 * writes a tab-separated row ending in ";", a pump node carrying three curve datasets, and
 * FactoryList, which saves and loads factories and their pumps. Save writes a line-based,
 * comma-separated text file, backing up any existing file first. Load reads that file back line by
 * line, attaching each line to the most recent Factory, Pump or Dataset line above it, and then
 * refits every pump curve. Save and Load share _filePath, which is the path most recently chosen
 * or passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using static Hydro.MapView.MapViewEnum;
using Hydro.CommonBase;
using Hydro.Core;
using Hydro.Core.ObjectEnum;
using Hydro.Core.Model;
using System.Drawing.Design;
using System.IO;

namespace Hydro.MapView
{
    #region 其他
    public class Vector3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Returns radians in [0, π]. A zero-length vector gives a division by zero and a NaN
        /// result. A cosine that rounding puts just past ±1 is held at ±1.
        /// </summary>
        public static double CalculateAngle(Vector3D v1, Vector3D v2)
        {
            // Example: v1=(1,0,0) and v2=(0,1,0) give a dot product of 0, lengths 1 and 1, a
            // cosine of 0 and an angle of π/2; v2=(2,0,0) gives 2/(1*2)=1 and an angle of 0.
            double dotProduct = v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;

            // 计算向量长度  
            double lengthV1 = Math.Sqrt(v1.X * v1.X + v1.Y * v1.Y + v1.Z * v1.Z);
            double lengthV2 = Math.Sqrt(v2.X * v2.X + v2.Y * v2.Y + v2.Z * v2.Z);

            // 计算夹角的余弦值  
            double cosTheta = Math.Max(-1, Math.Min(1, dotProduct / (lengthV1 * lengthV2)));

            // 计算夹角（弧度）  
            return Math.Acos(cosTheta);
        }

        /// <summary>
        /// Uses the same magnitude formula as CalculateAngle, e.g. (3,4,0) gives 5.
        /// </summary>
        public double Length
        {
            get
            {
                return Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z);
            }
        }
    }

    /// <summary>
    /// 自定义三维向量
    /// </summary>
    [Serializable]
    public class PointF3D
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        /// <summary>
        /// Stores float coordinates only and offers no vector operations, unlike Vector3D.
        /// </summary>
        public PointF3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
    #endregion

    #region 基础模型
    [Serializable]
    public class PipeViewModel : LinkViewModel
    {
        /// <summary>
        /// Redeclared with new only to attach property-grid attributes; the getter and setter
        /// forward to the base, so there is a single stored value whichever type a caller holds.
        /// </summary>
        [Category("基本信息")]
        [DisplayName("长度(m)")]
        [Browsable(true)]
        public new float Length
        {
            get
            {
                return base.Length;
            }
            set
            {
                base.Length = value;
            }
        }

        [Category("计算参数")]
        [DisplayName("海森威廉系数")]
        [Browsable(true)]
        public new float Roughness
        {
            get
            {
                return base.Roughness;
            }
            set
            {
                base.Roughness = value;
            }
        }

        [Category("计算参数")]
        [DisplayName("局部阻力系数")]
        [Browsable(true)]
        public new float MinorLoss
        {
            get
            {
                return base.MinorLoss;
            }
            set
            {
                base.MinorLoss = value;
            }
        }

        public override string ToString()
        {
            // A zero roughness is written back to the object as 110, so after ToString the
            // property reads 110, not 0.
            if (this.Roughness == 0)
            {
                this.Roughness = 110;
            }

            // Only Closed fills the status column; any other status leaves it empty, so the row
            // still has the same number of tabs.
            string status = this.Status == StatusType.Closed ? "CLOSED" : "";

            // Example: ID P1, nodes J1 and J2, length 100, diameter 200, roughness 0, minor loss
            // 0, not closed, gives "P1\tJ1\tJ2\t100\t200\t110\t0\t\t;\t".
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t;\t", this.ID, this.Node1, this.Node2, this.Length, this.Diameter, this.Roughness, this.MinorLoss, status);
        }
    }
    #endregion

    #region Params

    #endregion

    #region Function

    #endregion

    #region 防止误删除
    [Serializable]
    public class MeterViewModel : NodeViewModel
    {
        [Category("基本信息")]
        [DisplayName("当量模板")]
        [Editor(typeof(DlTemplateEditor), typeof(UITypeEditor))]
        [Browsable(true)]
        public string DlTemplateID {
            get;set;
        }
        public override String ToString()
        {
            // A null PatternID is set to "" on the object itself; DlTemplateID is not part of the
            // row.
            if (string.IsNullOrEmpty(this.PatternID))
            {
                this.PatternID = "";
            }
            return string.Format("{0}\t{1}\t{2}\t{3}\t;\t", this.ID, this.Elev, this.Demand, this.PatternID);
        }
    }

    [Serializable]
    public class JunctionViewModel : NodeViewModel
    {
        public override String ToString()
        {
            string pattern = this.PatternID;
            // A lone ";" is also treated as no pattern, and unlike Meter and Nozzle the object's
            // PatternID is left as it was.
            if (string.IsNullOrEmpty(pattern) || pattern == ";")
            {
                pattern = "";
            }
            return string.Format("{0}\t{1}\t{2}\t{3}\t;\t", this.ID, this.Elev, this.Demand, pattern);
        }
    }

    [Serializable]
    public class NozzleViewModel : NodeViewModel
    {
        [Category("基本信息")]
        [Description("房间")]
        [DisplayName("房间")]
        public string Room { get; set; }
        [Category("计算参数")]
        [Description("流量系数")]
        [DisplayName("流量系数K")]
        public float FlowCoefficient { get; set; }
        public override String ToString()
        {
            // Room and FlowCoefficient are shown in the property grid but are not written into
            // this row.
            if (string.IsNullOrEmpty(this.PatternID))
            {
                this.PatternID = "";
            }
            return string.Format("{0}\t{1}\t{2}\t{3}\t;\t", this.ID, this.Elev, this.Demand, this.PatternID);
        }
    }

    [Serializable]
    public class AreaViewModel : NodeViewModel, IBaseViewModel
    {
        /// <summary>
        /// Explicit implementations forward to the base flags, so they are reached only through an
        /// IBaseViewModel reference.
        /// </summary>
        bool IBaseViewModel.Selected
        {
            get
            {
                return base.Selected;
            }
            set
            {
                base.Selected = value;
            }
        }
        bool IBaseViewModel.Hovered
        {
            get
            {
                return base.Hovered;
            }
            set
            {
                base.Hovered = value;
            }
        }
    }

    [Serializable]
    public class PumpNodeViewModel : NodeViewModel
    {
        public PumpNodeViewModel()
        {
            // Every instance gets its own three datasets of degree 2, each built with a new
            // PumpViewModel rather than with this node.
            this.Datasets = new Dictionary<string, Dataset>
            {
                { "流量扬程曲线",  new Dataset("流量扬程曲线", new PumpViewModel(), 2) },
                { "流量功率曲线",  new Dataset("流量功率曲线", new PumpViewModel(), 2) },
                { "流量效率曲线",  new Dataset("流量效率曲线", new PumpViewModel(), 2) }
            };
        }
        public string HeadCurve { get; set; }
        public double 额定转速 { get; set; } = 1500;
        public double 额定功率 { get; set; } = 75;
        public double 当前转速 { get; set; } = 1500;
        public double 转速比 { get; set; } = 1; // 目标转速和原型水泵转速比

        /// <summary>
        /// Stays null unless a caller assigns a list.
        /// </summary>
        public List<string> Parameters { get; set; } = null;

        public string Node1 { get; set; }
        public string Node2 { get; set; }


        public Dictionary<string, Dataset> Datasets { get; set; }

        public double 额定流量 { get; set; }
        public double 额定扬程 { get; set; }

        /// <summary>
        /// These shorthands look up fixed keys, so if Datasets is replaced by a dictionary missing
        /// one of them, reading that property throws KeyNotFoundException; JsonIgnore keeps each
        /// curve from being serialized a second time beside Datasets.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Dataset 流量扬程曲线 => this.Datasets["流量扬程曲线"];
        [Newtonsoft.Json.JsonIgnore]
        public Dataset 流量功率曲线 => this.Datasets["流量功率曲线"];
        [Newtonsoft.Json.JsonIgnore]
        public Dataset 流量效率曲线 => this.Datasets["流量效率曲线"];

    }

    #endregion Params
    [Serializable]
    public class Factory
    {
        public string Name { get; set; }

        public FactoryType Type { get; set; }

        public List<PumpViewModel> Pumps { get; set; }

        public void CurveFit()
        {
            // Pumps must be non-null here; AddFactory and Load both set it to a new list.
            foreach (PumpViewModel model in Pumps)
            {
                model.CurveFit();
            }
        }
    }
    [Serializable]
    public class FactoryList
    {
        /// <summary>
        /// Both folders are resolved once, against the current directory at the time the object is
        /// constructed.
        /// </summary>
        private string _bakPath = Path.Combine(Directory.GetCurrentDirectory(), "bak\\");
        private string _fileDirectory = Path.Combine(Directory.GetCurrentDirectory(), "sav\\");
        private string _filePath;
        public List<Factory> Factories { get; set; }
        public FactoryList()
        {
            Factories = new List<Factory>();
        }
        public void AddFactory(string name, FactoryType type)
        {
            Factories.Add(new Factory() { Name = name, Type = type, Pumps = new List<PumpViewModel>() });
        }
        public PumpViewModel AddPump(Factory factory, string name, PumpType type)
        {
            PumpViewModel pump = new PumpViewModel() { Name = name, Type = type };
            factory.Pumps.Add(pump);
            return pump;
        }
        public void RemoveFactory(Factory factory)
        {
            Factories.Remove(factory);
        }
        public string Save(string filePath)
        {
            // A null path opens a save dialog; cancelling it returns null with nothing written and
            // no backup made.
            if (filePath == null)
            {
                using (System.Windows.Forms.SaveFileDialog fd = new System.Windows.Forms.SaveFileDialog())
                {
                    fd.InitialDirectory = _fileDirectory;
                    fd.Filter = "txt|*.txt|All|*.*";
                    if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        _filePath = fd.FileName;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                _filePath = filePath;
            }

            if (File.Exists(_filePath))
            {
                FileInfo fi = new FileInfo(_filePath);
                //备份文件
                if (!Directory.Exists(_bakPath))
                {
                    Directory.CreateDirectory(_bakPath);
                }
                // The backup name is the file name, then "_bak_", then the old file's last-write
                // time, then ".txt", so each earlier version of the file gets its own backup.
                string bak = Path.Combine(_bakPath, fi.Name + "_bak_" + fi.LastWriteTime.ToString("yyyy_MM_dd_HH_mm_ss") + ".txt");
                FileCopy.Copy(_filePath, bak, true);
            }

            // Layout: a Factory line, then for each pump a Pump line, then for each dataset a
            // Dataset line, optional range lines, and one "x,y" line per point; Load reads the
            // Pump fields by position, ss[3] to ss[7], in this same order.
            System.Text.StringBuilder data = new System.Text.StringBuilder();
            foreach (Factory f in Factories)
            {
                //protocol: Factory,type:FactoryType,name:string
                data.AppendLine(string.Format("Factory,{0},{1}", f.Type, f.Name));
                foreach (PumpViewModel p in f.Pumps)
                {
                    //protocol: Pump,type:PumpType,name:string,rotatingSpeed:double,Discharge:double,Head:double,Power:double
                    data.AppendLine(string.Format("Pump,{0},{1},{2},{3},{4},{5},{6}", p.Type, p.Name, p.额定转速, p.额定流量, p.额定扬程, p.额定功率, p.当前转速));

                    foreach (KeyValuePair<string, Dataset> kv in p.Datasets)
                    {
                        // The degree is written so that Load can restore it; a Dataset line
                        // without one is read back as degree 2.
                        data.AppendLine(string.Format("Dataset,{0},{1}", kv.Value.Name, kv.Value.degree));
                        if (kv.Value.range_X != null)
                        {
                            data.AppendLine(string.Format("Dataset_Range_X,{0},{1}", kv.Value.range_X.Min, kv.Value.range_X.Max));
                        }
                        if (kv.Value.range_Y != null)
                        {
                            data.AppendLine(string.Format("Dataset_Range_Y,{0},{1}", kv.Value.range_Y.Min, kv.Value.range_Y.Max));
                        }

                        if (kv.Value._data != null)
                        {
                            foreach (var pt in kv.Value._data)
                            {
                                // Load splits every line on commas and reads fixed positions, so a
                                // name containing a comma comes back cut off at that comma.
                                data.AppendLine($"{pt.X},{pt.Y}");
                            }
                        }
                    }
                }
            }

            // The whole file is replaced; the backup above is the only copy of the previous
            // contents.
            File.WriteAllText(_filePath, data.ToString());

            return _filePath;
        }
        public string Load(string fileName)
        {
            if (!Directory.Exists(_fileDirectory))
            {
                // Creates the save folder so that the dialog's initial directory exists.
                Directory.CreateDirectory(_fileDirectory);
            }
            if (fileName == null)
            {
                using (System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog())
                {
                    fd.InitialDirectory = _fileDirectory;
                    fd.Filter = "txt|*.txt|All|*.*";
                    if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        _filePath = fd.FileName;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                _filePath = fileName;
            }

            if (!File.Exists(_filePath))
            {
                // This check runs before Factories is cleared, so a missing file leaves the
                // current data untouched.
                throw new Exception("文件不存在");
            }
            // The list is cleared before parsing, so an exception partway through leaves only the
            // factories read so far.
            Factories.Clear();
            Factory lastFactory = null;
            PumpViewModel lastPump = null;
            Dataset dataset = null;
            List<PointF> lastPoints = null;
            // Order is a precondition: a Pump line needs a Factory line above it, a Dataset line
            // needs a Pump, and range and point lines need a Dataset; otherwise a null reference
            // is thrown.
            foreach (string line in File.ReadAllLines(_filePath))
            {
                string[] ss = line.Split(',');
                switch (ss[0])
                {
                    case "Factory":
                        {
                            FactoryType type = (FactoryType)System.Enum.Parse(typeof(FactoryType), ss[1]);
                            string name = ss[2];
                            lastFactory = new Factory() { Name = name, Type = type, Pumps = new List<PumpViewModel>() };
                            Factories.Add(lastFactory);
                            lastPump = null;
                            dataset = null;
                            break;
                        }
                    case "Pump":
                        {
                            {
                                PumpType type = (PumpType)System.Enum.Parse(typeof(PumpType), ss[1]);
                                string name = ss[2];
                                // Shorter Pump lines fall back to defaults:
                                // "Pump,<type>,P1,1450,100,32" has six fields, so power becomes 75
                                // and current speed 1500.
                                lastPump = new PumpViewModel() { Name = name, Type = type, 额定转速 = double.Parse(ss[3]), 额定流量 = double.Parse(ss[4]), 额定扬程 = double.Parse(ss[5]), 额定功率 = ss.Length > 6 ? double.Parse(ss[6]) : 75, 当前转速 = ss.Length > 7 ? double.Parse(ss[7]) : 1500 };
                                lastFactory.Pumps.Add(lastPump);
                                dataset = null;
                            }
                            break;
                        }
                    case "Dataset":
                        {
                            string name = ss[1];
                            int degree = 2;
                            if (ss.Length > 2)
                            {
                                degree = int.Parse(ss[2]);
                            }
                            dataset = new Dataset(name, lastPump, degree)
                            {
                                Data = new List<PointF>()
                            };
                            // A new point list is started for each dataset; a dataset with no
                            // point lines keeps the empty Data it was created with.
                            lastPoints = new List<PointF>();
                            // The entry is stored under the dataset's name and replaces any
                            // dataset of the same name that the pump already had.
                            lastPump.Datasets[dataset.Name] = dataset;
                            break;
                        }
                    case "Dataset_Range_X":
                        {
                            double min = 0;
                            double max = 0;
                            // A range line whose values do not both parse is skipped, and the
                            // range stays unset.
                            if (!(double.TryParse(ss[1], out min) && double.TryParse(ss[2], out max)))
                            {
                                break;
                            }
                            dataset.range_X = new DRange(min, max);
                            break;
                        }
                    case "Dataset_Range_Y":
                        {
                            double min = 0;
                            double max = 0;
                            if (!(double.TryParse(ss[1], out min) && double.TryParse(ss[2], out max)))
                            {
                                break;
                            }
                            dataset.range_Y = new DRange(min, max);
                            break;
                        }
                    default:
                        {
                            // Any unrecognised first field is read as a point; a blank line gives
                            // ss[0] as "", and float.Parse throws FormatException.
                            float x = float.Parse(ss[0]);
                            float y = float.Parse(ss[1]);
                            lastPoints.Add(new PointF(x, y));
                            dataset.Data = lastPoints;
                            break;
                        }
                }
            }
            // Refitting happens once after all the points are in, so each fit uses the loaded
            // data; Save writes the points without refitting.
            CurveFit();
            return _filePath;
        }

        public void CurveFit()
        {
            foreach (Factory f in Factories)
            {
                f.CurveFit();
            }
        }
    }
}
