/*
 * Defines the serializable models behind the map editor: reservoir, tank and valve objects, and
 * the template, region and floor structure that arranges them. A TemplateList singleton is loaded
 * from a JSON file (templates.json in the working directory by default) or filled with four
 * default templates. Other code finds a template by ID; Floor.template does so on each read. A
 * Template keeps its file path relative to the working directory. Its MapViewNetWork is built from
 * that file by loadInpFile and written back out by Export. Several model ToString overrides give
 * tab-separated rows that end in a ';' column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Hydro.HydraulicOptimizer;
using Hydro.Core;
using Hydro.CommonBase;
using System.Windows.Forms.DataVisualization.Charting;
using Hydro.Core.ObjectEnum;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using Hydro.MapView.Common;
using Hydro.Inp;
using static Hydro.MapView.MapViewEnum;
using System.Windows.Forms.DataVisualization;
using System.Numerics;
using System.Collections.Concurrent;

namespace Hydro.MapView
{
    /// <summary>
    /// 水源类
    /// </summary>
    [Serializable]
    public class ReservoirViewModel : NodeViewModel
    {
        #region Public Properties

        /// <summary>
        /// 需水量
        /// </summary>
        [Category("计算参数")]
        [Description("需水量")]
        [DisplayName("需水量(m³/h)")]
        [Browsable(false)]
        public float Demand { get; set; }


        /// <summary>
        /// 总水头
        /// </summary>
        [Category("计算参数")]
        [Description("总水头")]
        [DisplayName("绝对水压(m)")]
        public float Head { get; set; }


        #endregion

        #region Public Methods
        /// <summary>
        /// 转化为字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Writes the row as ID, head and pattern, separated by tabs, with a trailing ';'
            // column. Demand is not written.
            return string.Format("{0}\t{1}\t{2}\t;\t", ID, Head, PatternID);
        }
        #endregion
    }

    /// <summary>
    /// 水池类
    /// </summary>
    [Serializable]
    public class TankViewModel : NodeViewModel
    {
        /// <summary>
        /// 初始水位(m)
        /// </summary>
        [Category("计算参数")]
        [DisplayName("初始水位(m)")]
        public float InitLevel { get; set; } = 5f;

        /// <summary>
        /// 最低水位(m)
        /// </summary>
        [Category("计算参数")]
        [DisplayName("最低水位(m)")]
        public float MinLevel { get; set; }

        /// <summary>
        /// 最高水位(m)
        /// </summary>
        [Category("计算参数")]
        [DisplayName("最高水位(m)")]
        public float MaxLevel { get; set; } = 10f;

        /// <summary>
        /// 直径(mm)
        /// </summary>
        [Category("计算参数")]
        [DisplayName("直径(mm)")]
        [Browsable(false)]
        public float Diameter { get; set; } = 10f;

        /// <summary>
        /// 池底面积
        /// </summary>
        [Category("计算参数")]
        [DisplayName("池底面积")]
        public double Area
        {
            get
            {
                // The area is computed from Diameter each time and is never stored. For example,
                // Diameter 10 gives π·100/4 ≈ 78.54.
                return Math.PI * Math.Pow(this.Diameter, 2) / 4;
            }
            set
            {
                // Setting the area stores the diameter that would produce it: 2·√(area/π). For
                // example, 78.54 gives √25·2 = 10, so the getter then returns the same area.
                this.Diameter = (float)Math.Pow((value / Math.PI), 0.5) * 2f;
            }
        }

        /// <summary>
        /// 最小容积
        /// </summary>
        [Category("计算参数")]
        [DisplayName("最小容积")]
        public float MinVol { get; set; }

        [Category("计算参数")]
        [DisplayName("容积曲线")]
        public string VolCurve { get; set; } = "";

        [Category("计算参数")]
        [DisplayName("是否允许溢流")]
        public string Overflow { get; set; } = "";

        public TankViewModel()
        {

        }
        /// <summary>
        /// 实力化
        /// </summary>
        /// <param name="id"></param>
        /// <param name="elevation"></param>
        /// <param name="initlevel"></param>
        /// <param name="minlevel"></param>
        /// <param name="maxlevel"></param>
        /// <param name="diameter"></param>
        /// <param name="minvol"></param>
        /// <param name="volcurve"></param>
        /// <param name="overflow"></param>
        public TankViewModel(string id, string elevation, string initlevel, string minlevel, string maxlevel, string diameter, string minvol, string volcurve, string overflow)
        {
            this.ID = id;
            // The elevation uses float.Parse, so a missing or malformed value throws
            // FormatException or ArgumentNullException and stops construction.
            this.Elev = float.Parse(elevation);
            float tmp = 0;
            // Each of the other numbers uses TryParse, which sets tmp to 0 on failure. So an
            // unreadable initlevel stores 0, not the property default of 5, and no value carries
            // over from the field parsed before it.
            float.TryParse(initlevel, out tmp);
            this.InitLevel = tmp;
            float.TryParse(minlevel, out tmp);
            this.MinLevel = tmp;
            float.TryParse(maxlevel, out tmp);
            this.MaxLevel = tmp;
            float.TryParse(diameter, out tmp);
            this.Diameter = tmp;
            float.TryParse(minvol, out tmp);
            this.MinVol = tmp;
            this.VolCurve = "";
            this.Overflow = "";
        }
        /// <summary>
        /// 转化为字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Both curve fields are set to empty before formatting, so those two columns are
            // always written empty, and the object keeps the cleared values afterwards.
            this.VolCurve = "";
            this.Overflow = "";
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t;\t", ID, Elev, InitLevel, MinLevel, MaxLevel, Diameter, MinVol, VolCurve, Overflow);
        }
    }

    /// <summary>
    /// 阀门节点类
    /// </summary>
    [Serializable]
    public class ValveNodeViewModel : NodeViewModel
    {
        /// <summary>
        /// 初始化摩擦阻力系数
        /// </summary>
        [Category("计算参数")]
        [DisplayName("海森威廉系数")]
        [Browsable(true)]
        public float Roughness { get; set; } = 110;

        #region Public Properties

        /// <summary>
        /// 长度(m)
        /// </summary>
        [Category("基本信息")]
        [DisplayName("长度(m)")]
        [Browsable(true)]
        public float Length { get; set; }

        /// <summary>
        /// 口径(mm)
        /// </summary>
        [Category("基本信息")]
        [DisplayName("口径(mm)")]
        [Browsable(true)]
        public float Diameter { get; set; }

        /// <summary>
        /// A valve drawn as a node still records the IDs of its two end nodes, as ValveViewModel
        /// does through LinkViewModel.
        /// </summary>
        public string Node1 { get; set; }

        public string Node2 { get; set; }
        /// <summary>
        /// 局部阻力系数
        /// </summary>
        [Category("计算参数")]
        [DisplayName("局部阻力系数")]
        [Browsable(true)]
        public float MinorLoss { get; set; }

        /// <summary>
        /// 阀门类型
        /// </summary>
        [Category("基本信息")]
        [DisplayName("类型")]
        [Browsable(true)]
        public string Type { get; set; } = "GPV";


        /// <summary>
        /// 曲线
        /// </summary>
        [Category("基本信息")]
        [DisplayName("曲线")]
        [Browsable(true)]
        public string Setting { get; set; } = "GPVDefault";

        /// <summary>
        /// 初始状态
        /// </summary>
        [Category("计算参数")]
        [DisplayName("初始状态")]
        [Browsable(true)]
        public StatusType Status { get; set; }

        #endregion

        public ValveNodeViewModel() : base()
        {
        }

    }

    /// <summary>
    /// 阀门管线类
    /// </summary>
    [Serializable]
    public class ValveViewModel : LinkViewModel
    {

        #region Public Properties

        /// <summary>
        /// 初始化摩擦阻力系数
        /// </summary>
        [Category("计算参数")]
        [DisplayName("海森威廉系数")]
        [Browsable(true)]
        public float Roughness { get; set; } = 110;


        /// <summary>
        /// 长度(m)
        /// </summary>
        [Category("基本信息")]
        [DisplayName("长度(m)")]
        [Browsable(true)]
        public float Length { get; set; }

        /// <summary>
        /// 口径(mm)
        /// </summary>
        [Category("基本信息")]
        [DisplayName("口径(mm)")]
        [Browsable(true)]
        public new float Diameter { get => base.Diameter; set => base.Diameter = value; }

        /// <summary>
        /// 局部阻力系数
        /// </summary>
        [Category("计算参数")]
        [DisplayName("局部阻力系数")]
        [Browsable(true)]
        public new float MinorLoss { get => base.MinorLoss; set => base.MinorLoss = value; }

        /// <summary>
        /// 阀门类型
        /// </summary>
        [Category("基本信息")]
        [DisplayName("类型")]
        [Browsable(true)]
        public string Type { get; set; } = "GPV";


        /// <summary>
        /// 曲线
        /// </summary>
        [Category("基本信息")]
        [DisplayName("曲线")]
        [Browsable(true)]
        public string Setting { get; set; } = "GPVDefault";

        #endregion

        #region Public Methods

        /// <summary>
        /// 转化为字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Diameter and MinorLoss are written with four decimals (100 becomes "100.0000").
            // Length and Roughness are not written.
            return string.Format("{0}\t{1}\t{2}\t{3:F4}\t{4}\t{5}\t{6:F4}\t;\t",
                ID, Node1, Node2, Diameter, Type, Setting, MinorLoss);
        }

        #endregion
    }

    /// <summary>
    /// 一个分区
    /// </summary>
    [Serializable]
    public class TRegion
    {
        /// <summary>
        /// 默认水流上到下
        /// </summary>
        public bool isDirectionUp { get; set; } = true;

        /// <summary>
        /// 分区名字
        /// </summary>
        public string Name { get; set; } = "新分区";
        /// <summary>
        /// 分区下的楼层数据
        /// </summary>
        public List<Floor> Floors { get; set; } = new List<Floor>();


        //转化该类名字
        public override string ToString()
        {
            return this.Name;
        }

        public string JoinNode { get; set; }

        public TRegion()
        {

        }

    }

    /// <summary>
    /// 一个楼层
    /// </summary>
    [Serializable]
    public class Floor
    {
        public string BackgroundImg;

        /// <summary>
        /// 显示在界面中的视角信息
        /// 方便保存界面的信息
        /// </summary>
        public MapDimensions MapView { get; set; }

        //自生成的楼层名称
        public string Name { get { return string.Format("{0}楼", FloorIndex); } }
        //模板ID
        public string TemplateID { get; set; }

        //该层所对应的模板
        [JsonIgnore]
        public Template template
        {
            //根据ID从模板列表中去找对应的信息
            get
            {
                // The template is looked up again in the TemplateList singleton on each read and
                // is not cached. The result is null when no template has this ID, and the read
                // throws if TemplateList.Init has not run. JsonIgnore keeps it out of the JSON,
                // which saves only TemplateID.
                return TemplateList.GetTemplate(TemplateID);
            }
        }
        //该楼层是第几层
        public int FloorIndex = 1;
        //标高
        public float Elev;

        /// <summary>
        /// Name is built from FloorIndex, so floor 3 is named "3楼". FloorIndex starts at 1.
        /// </summary>
        public Floor()
        {
        }

        /// <summary>
        /// The copy keeps the floor's template. MapView is binary deep-copied so the two floors do
        /// not share one view.
        /// </summary>
        public Floor(Floor other)
        {
            this.FloorIndex = other.FloorIndex;
            this.TemplateID = other.TemplateID;
            this.BackgroundImg = other.BackgroundImg;
            this.Elev = other.Elev;
            this.MapView = other.MapView == null ? null : Copy.DeepCopyByBin(other.MapView);


        }
        public Floor(int floorIndex, string tempID, float floorElevation, MapDimensions otherInfo)
        {
            this.FloorIndex = floorIndex;
            this.TemplateID = tempID;
            this.Elev = floorElevation;
            // Unlike the copy constructor, this stores the given MapDimensions as it is, so the
            // caller and the floor share one object.
            this.MapView = otherInfo;
        }
    }

    /// <summary>
    /// 地图模板模型
    /// </summary>
    [Serializable]
    public class Template
    {
        private string _ID;
        private string _filePath;
        /// <summary>
        /// 总平面图背景图片绝对路径
        /// </summary>
        private string _BackGroundImg_FullPath;
        /// <summary>
        /// 背景图标高
        /// </summary>
        public float BackGroundElev = 0;

        /// <summary>
        /// 背景下的X
        /// </summary>
        public float BackGroundImgX;

        /// <summary>
        /// 背景下的Y
        /// </summary>
        public float BackGroundImgY;

        /// <summary>
        /// 背景下的Height
        /// </summary>
        public float BackGroundImgHeight;

        /// <summary>
        /// 背景下的width
        /// </summary>
        public float BackGroundImgWidth;

        /// <summary>
        /// 背景图旋转角度
        /// </summary>
        public float BackGroundImgRotaAngle;

        /// <summary>
        /// 第一个参考点
        /// </summary>
        public PointF BackGroundPoint1;

        /// <summary>
        /// 第二个参考点
        /// </summary>
        public PointF BackGroundPoint2;

        /// <summary>
        /// Marked [NonSerialized], so a binary deep copy of a Template gives null here. Export
        /// needs a network, so after such a copy call loadInpFile again or assign one.
        /// </summary>
        [NonSerialized]
        [Category("其他参数")]
        [Description("对象的ID唯一标识")]
        [Browsable(false)]

        public MapViewNetWork network;

        /// <summary>
        /// 对象的ID唯一标识
        /// </summary>
        [Category("基本信息")]
        [Description("对象的ID唯一标识")]
        [DisplayName("模板ID")]
        [Browsable(true)]
        public string ID
        {
            get
            {
                // Reading the ID of a template whose ID is null or empty creates and stores a new
                // GUID. Once read, the ID stays the same.
                if (_ID == null || _ID == "")
                {
                    _ID = Guid.NewGuid().ToString();
                }
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
        //节点ID
        [Category("基本信息")]
        [DisplayName("名称")]
        public string Name { get; set; }

        public Template()
        {

            _ID = new Guid().ToString();
            this.Name = "临时";
            this.filePath = null;

        }
        /// <summary>
        /// A null ID gets a fresh GUID; any other ID is kept.
        /// </summary>
        public Template(string ID, string name, string address, TemplateType type)
        {
            // Only null gets a fresh GUID here. An empty string is stored, and the ID getter
            // replaces it on the first read.
            if (ID == null)
            {
                _ID = Guid.NewGuid().ToString();
            }
            else
            {
                _ID = ID;
            }
            this.Name = name;
            this.filePath = address;
            this.Type = type;
        }

        /// <summary>
        /// The setter stores the path relative to the working directory when the path contains it.
        /// For example, with working directory C:\app, C:\app\template\a.inp becomes
        /// template\a.inp, since the leading backslash left after the replacement is dropped. Other
        /// paths and null are stored as given.
        /// </summary>
        [Category("计算参数")]
        [DisplayName("路径INP")]
        public string filePath { get { return _filePath; } set { string inpFilePath = value; string currentFilePath = Directory.GetCurrentDirectory(); if (inpFilePath != null && inpFilePath.IndexOf(currentFilePath) >= 0) { inpFilePath = inpFilePath.Replace(currentFilePath, ""); if (inpFilePath[0] == '\\') { inpFilePath = inpFilePath.Substring(1); } } this._filePath = inpFilePath; } }


        [Browsable(false)]
        public string BackGroundImg_FullPath
        {
            get
            {
                // With no explicit image path, the default is the template file's full path with
                // its extension swapped for .png. For example, …\楼层1.inp becomes …\楼层1.png.
                if (string.IsNullOrEmpty(_BackGroundImg_FullPath))
                {
                    //默认文件名为inp文件夹名称
                    FileInfo fileInfo = new FileInfo(FullPath);
                    return fileInfo.FullName.Substring(0, fileInfo.FullName.Length - fileInfo.Extension.Length) + ".png";
                }
                return _BackGroundImg_FullPath;
            }
            set { _BackGroundImg_FullPath = value; }
        }

        /// <summary>
        /// Any leading backslashes are trimmed and stored back through the setter, and the result
        /// is joined to the working directory. A null filePath gives the working directory itself.
        /// </summary>
        [Browsable(false)]
        public string FullPath { get { if (filePath != null) { filePath = filePath.TrimStart('\\'); } return Path.Combine(System.IO.Directory.GetCurrentDirectory(), filePath == null ? "" : filePath); } }

        /// <summary>
        /// 获得实时详图对应的贝壳或户表的Excel路径
        /// </summary>
        [Browsable(false)]
        public string ImportExcelPath { get; set; }

        /// <summary>
        /// 获得实时详图对应的贝壳或户表的Excel行索引
        /// </summary>
        [Browsable(false)]
        public int ImportExcelIndex { get; set; }

        [Category("基本信息")]
        [Description("类型")]
        [DisplayName("类型")]
        [Browsable(true)]
        public TemplateType Type { get; set; }

        /// <summary>
        /// Each template gets its own MapOption with the defaults that class sets.
        /// </summary>
        public MapOption mapOption { get; set; } = new MapOption();

        /// <summary>
        /// 各个坐标的偏移量
        /// </summary>
        [Browsable(false)]
        public PointF3D OffSet { get; set; } = new PointF3D(0, 0, 0);

        [Category("计算参数")]
        [DisplayName("最高级数")]
        public int MaxLevel { get; set; } = 99;

        /// <summary>
        /// 如果楼层只有1个则Regions包含1个，否则包含与楼层相同个数的Regions
        /// </summary>
        [Category("楼层")]
        [DisplayName("楼层")]
        public List<TRegion> Regions { get; set; }

        [DisplayName("颜色分级方案")]
        public List<Colour> Colours { get; set; } = new List<Colour>();

        [Category("基本信息")]
        [DisplayName("标高")]
        [Browsable(false)]
        public float Elev
        {
            // Elev, Diameter and Level are read-only and always return 0.
            get { return 0; }

        }
        [Browsable(false)]
        public float Diameter
        {
            get { return 0; }

        }
        [Browsable(false)]
        public float Level
        {
            get { return 0; }

        }
        [Category("其他参数")]
        [DisplayName("开始节点")]
        public string Node1 { get; set; }

        [Category("其他参数")]
        [DisplayName("结束节点")]
        public string Node2 { get; set; }



        [Browsable(false)]
        public string X { get; set; }

        [Browsable(false)]
        public string Y { get; set; }

        [Browsable(false)]
        public string Visible { get; set; }

        /// <summary>
        /// 默认视角
        /// </summary>
        [Category("默认视角")]
        [DisplayName("视角")]
        [Browsable(false)]
        public MapDimensions view { get; set; }

        [Category("默认视角")]
        [DisplayName("中心X")]
        [Browsable(true)]
        public float CenterX
        {
            // These default-view properties read through to view. With no view they return the
            // defaults 0, 0, 1, 0 and 90 (CenterX, CenterY, zoom, rotation, rotationF).
            get
            {
                if (view != null)
                {
                    return view.Center.X;
                }
                return 0;
            }
            set
            {
                // Any setter first creates an empty view when none exists, so setting one value
                // can bring view into being.
                if (view == null)
                    view = new MapDimensions();
                view.Center = new PointF(value, view.Center.Y);
            }
        }
        [Category("默认视角")]
        [DisplayName("中心Y")]
        [Browsable(true)]
        public float CenterY
        {
            get
            {
                if (view != null)
                {
                    return view.Center.Y;
                }
                return 0;
            }
            set
            {
                if (view == null)
                    view = new MapDimensions();
                // Only Y changes. X is copied from the current center, because the Center point is
                // replaced as a whole.
                view.Center = new PointF(view.Center.X, value);
            }
        }

        [Category("默认视角")]
        [DisplayName("缩放")]
        [Browsable(true)]
        public float zoom
        {
            get
            {
                if (view != null)
                {
                    return view.zoom;
                }
                return 1;
            }
            set
            {
                if (view == null)
                    view = new MapDimensions();
                view.zoom = value;
            }
        }

        [Category("默认视角")]
        [DisplayName("旋转角度")]
        [Browsable(true)]
        public double rotation
        {
            get
            {
                if (view != null)
                {
                    return view.rotation;
                }
                return 0;
            }
            set
            {
                if (view == null)
                    view = new MapDimensions();
                view.rotation = value;
            }
        }

        [Category("默认视角")]
        [DisplayName("俯视角度")]
        [Browsable(true)]
        public double rotationF
        {
            get
            {
                if (view != null)
                {
                    return view.rotationF;
                }
                return 90;
            }
            set
            {
                if (view == null)
                    view = new MapDimensions();
                view.rotationF = value;
            }
        }

        /// <summary>
        /// 转化该类为字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Name;
        }
        /// <summary>
        /// 根据路径导出到指定文件
        /// </summary>
        /// <param name="path"></param>
        public void Export(string path)
        {
            // Needs network to have been built by loadInpFile or assigned, because it is
            // dereferenced directly.
            network.BuildToInp(path, null, null, false);
        }

        /// <summary>
        /// 读取inp文件，构建该模板所对应的network对象
        /// </summary>
        /// <returns></returns>
        public bool loadInpFile()
        {
            // A new network is created on every call and replaces any earlier one, even when the
            // build fails.
            network = new MapViewNetWork();
            // The INP file is read from FullPath. When the build fails, the method returns false,
            // the new network stays assigned, and no visibility is set.
            if (network.BuildFromInp(FullPath, false))
            {
                //根据当前模板的最大等级进行可见性显示
                network.MapObjects.ForEach(p =>
                {
                    //有可能等级为0，如果为0则保持默认可见
                    if (p.Level > MaxLevel)
                    {
                        // An object is shown only if its Level is at most MaxLevel. With the
                        // default of 99, level 100 is hidden and levels 0 to 99 are shown. Every
                        // object is set each time, so objects hidden before can become visible
                        // again.
                        p.Visible = false;
                    }
                    else
                    {
                        p.Visible = true;
                    }
                });
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// 业务系统保存自定义地图的模板List类
    /// </summary>
    [Serializable]
    public class TemplateList
    {
        /// <summary>
        /// 存储模板列表
        /// </summary>
        public List<Template> templates = new List<Template>();

        /// <summary>
        /// 模板实例，采用单件模式
        /// </summary>
        public static TemplateList instance;

        /// <summary>
        /// 模板文件路径
        /// </summary>
        public static string _tempListPath;

        /// <summary>
        /// 获得模板列表
        /// </summary>
        /// <returns></returns>
        public static List<Template> GetTemplates()
        {
            // Before Init this returns a new empty list that is not tied to any instance, so
            // adding to it changes nothing.
            if (instance != null)
            {
                return instance.templates;
            }
            return new List<Template>();
        }

        /// <summary>
        /// 是否已经初始化
        /// </summary>
        public static bool Inited;

        /// <summary>
        /// 解析模板文件—解析坐标
        /// </summary>
        public static void Init(string filePath = null)
        {
            // With no argument, the list is read from templates.json in the current working
            // directory. That path is kept for later SaveToFile calls.
            if (filePath == null)
            {
                _tempListPath = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "templates.json");
            }
            else
            {
                _tempListPath = filePath;
            }
            if (File.Exists(_tempListPath))
            {
                string json = File.ReadAllText(_tempListPath);
                if (json != null && json != "")
                {
                    // JSON that cannot be parsed is ignored without a message, and the code falls
                    // through to the defaults below.
                    try
                    {
                        instance = (TemplateList)JsonConvert.DeserializeObject(json, typeof(TemplateList));
                    }
                    catch
                    {
                    }
                }
            }

            // The four default templates are created only when nothing was loaded. Each gets a new
            // GUID because a null ID is passed. An instance from an earlier Init stays in place if
            // the file is missing.
            if (instance == null)
            {
                instance = new TemplateList();
                AddTemp(new Template(null, "小区模板", @"template\小区模板\", TemplateType.小区模板));
                AddTemp(new Template(null, "分区模板", @"template\单元分区模板\", TemplateType.单元分区模板));
                AddTemp(new Template(null, "单元模板", @"template\单元模板\", TemplateType.单元模板));
                AddTemp(new Template(null, "楼层1", @"template\楼层模板\楼层1.inp", TemplateType.楼层模板));
            }
            // Set to true whether the file loaded, failed or was missing.
            Inited = true;
        }

        /// <summary>
        ///     保存描述模板列表的文件
        /// </summary>
        public static void SaveToFile(string filePath = null)
        {
            // With no argument, the file is written to the path chosen by the last Init. If Init
            // never ran, that path is null.
            if (filePath == null)
            { filePath = _tempListPath; }

            if (File.Exists(filePath))
            {
                // Any old .bak file is deleted first, and the current file is then copied to it,
                // so one backup of the previous save is kept.
                string filePath_bak = filePath + ".bak";
                if (File.Exists(filePath_bak))
                {
                    File.Delete(filePath_bak);
                }
                FileCopy.Copy(filePath, filePath_bak, true);
            }
            // Serializes the whole singleton with indentation and writes it over the target file.
            // JsonIgnore members such as Floor.template are not written.
            JsonSerializerSettings jsonSetting = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = new ShouldSerializeContractResolver(),
            };

            string json = JsonConvert.SerializeObject(instance, Formatting.Indented, jsonSetting);
            File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// 增加新的 模板对象
        /// </summary>
        /// <returns></returns>
        public static Template AddNewTemp(TemplateType selectedType = TemplateType.其他)
        {
            // Finds the lowest free index for the name. For example, if 其他_0 and 其他_1 exist, the
            // new template is 其他_2 with path template\其他\其他_2.inp. Init must have run, because
            // instance is dereferenced directly.
            int i = 0;
            while (instance.templates.Find(t => { return t.Name == string.Format("{0}_{1}", selectedType, i); }) != null)
            {
                i++;
            }
            Template temp = new Template(System.Guid.NewGuid().ToString(), string.Format("{0}_{1}", selectedType, i), string.Format(@"template\{0}\{0}_{1}.inp", selectedType, i), selectedType);
            // The new template starts with no default view, so its view properties return their
            // defaults until one is set.
            temp.view = null;
            if (File.Exists(temp.FullPath))
            {
                // A file already at the new path is deleted so the template starts empty. Any
                // delete failure is ignored, and the old file then stays.
                try
                {
                    File.Delete(temp.FullPath);
                }
                catch (Exception)
                {

                }
            }
            instance.templates.Add(temp);
            return temp;
        }

        /// <summary>
        /// 增加已有的模板
        /// </summary>
        /// <param name="temp"></param>
        /// <returns></returns>
        public static Template AddTemp(Template temp)
        {
            // Adds the template without checking for a duplicate ID or name.
            instance.templates.Add(temp);
            return temp;
        }

        /// <summary>
        /// 根据ID获取模型
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static Template GetTemplate(string ID)
        {
            // Returns the first template with a matching ID, or null when none matches.
            return instance.templates.Find(t => { return t.ID == ID; });
        }

    }
}
