/*
 * Supports the map view with shared helpers: deep copies made by a binary serialize and
 * deserialize round trip, a static list of records kept for undo, a read-only flag clear for
 * files, a PointF to Point conversion, and display options for drawing. MapObjectType members are
 * mapped to their view-model types and sorted into node and non-node kinds. UndoRedoCommand pairs
 * an old and a new value with the actions that apply them. The static members of Global are one
 * shared state for the whole process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Hydro.Core;
using static Hydro.MapView.MapViewEnum;

namespace Hydro.MapView.Common
{
    /// <summary>
    /// Deep copies are built by writing the object graph to memory and reading it back. Every
    /// object reached from the argument must be of a [Serializable] type, or Serialize throws.
    /// Fields marked [NonSerialized] come back as their default values.
    /// </summary>
    public static class Copy
    {
        /// <summary>
        /// 泛型生成数组的拷贝函数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static List<object> deepcopy(List<object> obj)
        {
            // Both deepcopy overloads only forward to DeepCopyByBin with the list's own type, so
            // the list and each element in it are new objects.
            return DeepCopyByBin<List<object>>(obj);
        }

        /// <summary>
        /// 泛型生成数组的拷贝函数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static List<string> deepcopy(List<string> obj)
        {
            return DeepCopyByBin<List<string>>(obj);
        }

        /// <summary>
        /// 拷贝一个对象,泛型能自动进行类型转换
        /// </summary>
        /// <typeparam name="T">范型变量</typeparam>
        /// <param name="obj">要拷贝的对象</param>
        /// <returns>返回被拷贝的对象</returns>
        public static T DeepCopyByBin<T>(T obj)
        {
            // The stream lives only for this call. The result is a fresh graph with no references
            // shared with obj. Serializer exceptions are not caught and reach the caller.
            object retval;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Serialize(ms, obj);
                // Serialize leaves the position at the end of the stream, so it is moved back to
                // the start before Deserialize reads.
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                retval = bf.Deserialize(ms);
                ms.Close();
            }
            return (T)retval;
        }

        /// <summary>
        /// 扩展方法实现深度拷贝
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepCopy<T>(this T obj)
        {
            // Works the same way as DeepCopyByBin but as an extension method, so it can be called
            // as value.DeepCopy() on any type, with the same rule that the type must be
            // serializable.
            object retval;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Serialize(ms, obj);
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                retval = bf.Deserialize(ms);
                ms.Close();
            }
            return (T)retval;
        }
    }
    /// <summary>
    /// Static and process-wide: every caller reads and changes the same undo record list and index.
    /// </summary>
    public static class Global
    {
        // 用来记录全部的对象，以便撤销（Undo）
        public static List<MapObjectRecord> mapObjectRecords = new List<MapObjectRecord>();
        public static int RecordIndex = 0;

        /// <summary>
        /// A missing file is ignored. For an existing file only the ReadOnly attribute is cleared,
        /// and every other attribute stays as it was.
        /// </summary>
        public static void ClearFileReadOnly(string filePath)
        {
            if (File.Exists(filePath))
            {
                FileAttributes fileAttributes = File.GetAttributes(filePath);
                // The check is needed because the XOR below toggles the flag. Without it, a file
                // that was writable would be made read-only.
                if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    fileAttributes = fileAttributes ^ FileAttributes.ReadOnly;
                    File.SetAttributes(filePath, fileAttributes);
                }
            }
        }
        public static List<string> curveStrings = new List<string>() { "流量扬程曲线", "流量功率曲线", "流量效率曲线" };
    }
    /// <summary>
    /// Converts by casting each coordinate to int, which truncates toward zero, so (2.7, -1.7)
    /// becomes (2, -1) and is not rounded.
    /// </summary>
    public static class PointFExtansion
    {
        public static Point ToPoint(this PointF p)
        {
            return new Point((int)p.X, (int)p.Y);
        }
    }

    /// <summary>
    /// Display settings are held per template, through Template.mapOption. Each template starts
    /// with a link multiplier of 0.6667, a node multiplier of 1, and both valves and junctions
    /// shown.
    /// </summary>
    public class MapOption
    {
        /// <summary>
        /// 线乘数
        /// </summary>
        public float Link_multiply { get; set; } = 0.6667f;
        /// <summary>
        /// 节点乘数
        /// </summary>
        public float junction_multiply { get; set; } = 1;

        /// <summary>
        /// 显示阀门
        /// </summary>
        public bool _ShowValve { get; set; } = true;

        /// <summary>
        /// 显示节点
        /// </summary>
        public bool _ShowJunction { get; set; } = true;
    }

    public static class GlobalExtension
    {
        /// <summary>
        /// Returns the view-model class drawn for a given kind of object. 全部 and any member without
        /// a case give null, so callers must handle null before using the type.
        /// </summary>
        public static Type GetObjType(this MapObjectType type)
        {
            switch (type)
            {
                case MapObjectType.全部:
                    return null;
                case MapObjectType.节点:
                    return typeof(JunctionViewModel);
                case MapObjectType.水表:
                    return typeof(MeterViewModel);
                case MapObjectType.水库:
                    return typeof(ReservoirViewModel);
                case MapObjectType.水池:
                    return typeof(TankViewModel);
                case MapObjectType.喷头:
                    return typeof(NozzleViewModel);
                case MapObjectType.管线:
                    return typeof(PipeViewModel);
                case MapObjectType.阀门:
                    return typeof(ValveViewModel);
                case MapObjectType.重复器:
                    return typeof(RepeaterViewModel);
                case MapObjectType.水泵:
                    return typeof(PumpViewModel);
                case MapObjectType.阀门点:
                    return typeof(ValveNodeViewModel);
                case MapObjectType.水泵点:
                    return typeof(PumpNodeViewModel);
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Returns true for 全部 and for the point kinds (节点, 水库, 水池, 水表, 喷头, 阀门点, 水泵点). It returns
        /// false for 管线, 阀门, 重复器, 水泵 and any member without a case.
        /// </summary>
        public static bool isNodeType(this MapObjectType type)
        {
            switch (type)
            {
                case MapObjectType.全部:
                    return true;
                case MapObjectType.节点:
                    return true;
                case MapObjectType.水库:
                    return true;
                case MapObjectType.水池:
                    return true;
                case MapObjectType.水表:
                    return true;
                case MapObjectType.喷头:
                    return true;
                case MapObjectType.阀门点:
                    return true;
                case MapObjectType.水泵点:
                    return true;
                default:
                    break;
            }
            return false;
        }
    }

    /// <summary>
    /// One undo entry: the object that changed, the name of the changed value, and the value that
    /// was stored.
    /// </summary>
    public class MapObjectRecord
    {
        public IBaseViewModel mapObject { get; set; }
        public string ValueName { get; set; }
        public object Value { get; set; }

    }
    /// <summary>
    /// The command holds both values, so it can be undone and redone as many times as needed. Undo
    /// passes the old value and Redo the new value to their actions.
    /// </summary>
    public class UndoRedoCommand<T>
    {
        private readonly T _oldValue;
        private readonly T _newValue;
        private readonly Action<T> _undoAction;
        private readonly Action<T> _redoAction;

        public UndoRedoCommand(T oldValue, T newValue, Action<T> undoAction, Action<T> redoAction)
        {
            _oldValue = oldValue;
            _newValue = newValue;
            _undoAction = undoAction;
            _redoAction = redoAction;
        }

        /// <summary>
        /// A null action makes the call do nothing and raises no error.
        /// </summary>
        public void Undo() => _undoAction?.Invoke(_oldValue);
        public void Redo() => _redoAction?.Invoke(_newValue);
    }
}
