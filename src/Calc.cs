/*
 * Runs one optimizer computation and blocks the caller until it ends. GetCalcResult initializes a
 * WDNModelOptimizer with a config file and the input file, registers onFinish and onError as
 * completion callbacks, starts the run and polls isFinished under lockobj. Either callback raises
 * the flag under that lock. onFinish first swaps in the parameter object whose ResultPoints are
 * returned, while onError leaves a message that the caller rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Hydro.HydraulicOptimizer;
using Hydro.CommonBase;
namespace Hydro.MapView
{
    public class calc
    {
        public WDNModelOptimizer wdo;
        private object lockobj = new object();
        public WdnmoParam wParam;
        public DateTime time = DateTime.Now;
        public DateTime T_time = DateTime.Now;
        public bool isFinished = false;
        private string errorMessage;
        public object FOBJ = new object();
        public  List<TimePoint> GetCalcResult(string InpPath, WdnmoParam wP, string configPath = null)
        {
            string checkMessage = null;

            Console.Write("请输入重复计算次数：(默认：1)");
            T_time = DateTime.Now;
            var optimizer = new WDNModelOptimizer(new GeneticParams(0));
            wParam = wP;
            var wdnmoParam = wParam;
            // Each run waits for its own callback, so a flag or error left by an earlier run on
            // this instance is cleared first.
            lock (lockobj)
            {
                isFinished = false;
                errorMessage = null;
            }

            time = DateTime.Now;
            if (configPath == null)
            {
                // Joined by plain concatenation, so GlobalPath.configPath must already end with a
                // directory separator.
                configPath = GlobalPath.configPath + "config_calc.wdb";
            }
            // A non-null return is the failure reason, and the optimizer is closed before the
            // throw.
            checkMessage = optimizer.Init(configPath, InpPath, onFinish, onError, null, wdnmoParam, false, false);
            

            if (checkMessage != null)
            {
                optimizer.Close();
                throw new Exception(checkMessage);
            }
            checkMessage = optimizer.Run(wdnmoParam, false, 0);
            // Spins without sleeping until a callback raises the flag; reading it under lockobj
            // makes the values the callback wrote before it visible here.
            while (true)
            {
                lock (lockobj)
                {
                    if (isFinished)
                    {
                        //true 表示全局计算完了
                        if (optimizer != null)
                            optimizer.Close();
                        break;
                    }
                }
            }
            // An error reported through onError is thrown here, on the waiting caller's thread.
            if (errorMessage != null)
                throw new Exception(errorMessage);
            // This is the object onFinish received, which need not be wP.
            return wParam.ResultPoints;

        }
        /// <summary>
        /// Returns the file's whole text without parsing it; StreamReader throws if the path cannot
        /// be opened.
        /// </summary>
        public string getStringByJson(string path)
        {
            StreamReader reader = new System.IO.StreamReader(path);
            string jsonstr = reader.ReadToEnd();
            reader.Close();
            return jsonstr;
        }
        /// <summary>
        /// 优化结束返回的方法
        /// </summary>
        /// <param name="modelParams"></param>
        public void onFinish(object modelParams)
        {
            // An argument that is not a WdnmoParam yields null here, and GetCalcResult then fails
            // when it reads ResultPoints.
            var _modelParams = modelParams as WdnmoParam;
            // Closes wdo, when set, after 100 ms on its own thread, so this callback does not wait
            // for the close.
            new Thread(() =>
            {
                Thread.Sleep(100);
                if (wdo != null)
                    wdo.Close();
            }).Start();
       
            // Assigned before the flag is raised, so the waiting loop never sees isFinished
            // without the new parameters.
            wParam = _modelParams;
            lock (lockobj)
            {
                isFinished = true;
            }
        }
        /// <summary>
        /// 优化出错返回的方法
        /// </summary>
        /// <param name="result"></param>
        public void onError(object result)
        {
            new Thread(() =>
            {
                Thread.Sleep(1000);
                if (wdo != null)
                    wdo.Close();
            }).Start();
            // The reason is kept for the waiting loop, which throws it once the flag is raised.
            lock (lockobj)
            {
                errorMessage = "计算失败,原因：" + result;
                isFinished = true;
            }
        }
    }
}
