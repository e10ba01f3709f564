/*
 * Starts VanScale's remaining PLC signal groups and handshakes in the background, one loader per
 * signal. Each loader builds a BackgroundWorker whose DoWork asks ISubServer to create a group or
 * handshake on IDeviceChannel by name and stores it in a VanScale field, then starts the worker
 * and returns at once. Failures inside the work and failures starting it are both logged under the
 * CustomScale log type. The loaders do not wait on one another, so their fields fill in no fixed
 * order.
 */
using System;
using System.ComponentModel;
using Common;
using DriverServiceEx;

namespace CustomScale.Business.CustomScale
{
    /// <summary>
    /// 其余信号的子组和握手加载
    /// </summary>
    public partial class VanScale
    {
        /// <summary>
        /// 加载码盘重量信息
        /// </summary>
        void InitLoadSubBucketWeighing()
        {
            // Returns as soon as the work is queued; IPLCRepuestHandshakeDataUpload and
            // ISubGroupBucketWeighing keep their previous values until the worker has run on a
            // thread-pool thread.
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // The DataUpload handshake is created first; if that call throws, the
                            // BucketWeighing group is never requested and only that first
                            // exception is logged.
                            IPLCRepuestHandshakeDataUpload = ISubServer.CreatePLCRepuestHandshake(IDeviceChannel, "DataUpload");
                            ISubGroupBucketWeighing = ISubServer.CreateGroup(IDeviceChannel, "BucketWeighing");
                        }
                        catch (Exception ex)
                        {
                            // No RunWorkerCompleted handler is attached, so an exception escaping
                            // DoWork would only be kept in the worker's completed arguments and
                            // never seen; this catch is where a creation failure is recorded.
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    // Disposing the worker when the using block ends does not cancel the queued
                    // work; the assignments still happen afterwards.
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // This outer catch sees only failures in building or starting the worker, not the
                // creation calls inside DoWork. global:: is needed because inside this namespace
                // Common alone would bind to CustomScale.Business.Common instead of the top-level
                // Common that holds Log.
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载系统测量信号准备信息
        /// </summary>
        void InitLoadSubMeasuringFlag()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    // DoWork is attached before RunWorkerAsync so the handler is in place when the
                    // pool thread begins; the send and args parameters are unused, and the lambda
                    // reaches the fields through this.
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // MeasuringFlag is the group name ISubServer looks up on
                            // IDeviceChannel; a failed call leaves ISubGroupMeasuringFlag
                            // unchanged and nothing here retries it.
                            ISubGroupMeasuringFlag = ISubServer.CreateGroup(IDeviceChannel, "MeasuringFlag");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // Reached only when the worker cannot be built or started; the group is then never
                // requested.
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载系统准备测量信号
        /// </summary>
        void InitLoadSubNextMeasuringFlag()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // Every call builds a fresh worker and group, so calling this loader
                            // twice creates NextMeasuringFlag twice, and the worker that finishes
                            // last decides which group ISubGroupNextMeasuringFlag holds.
                            ISubGroupNextMeasuringFlag = ISubServer.CreateGroup(IDeviceChannel, "NextMeasuringFlag");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // Reached only if the worker cannot be constructed or started; in that case
                // NextMeasuringFlag is never requested.
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载报警信息
        /// </summary>
        void InitLoadSubAlarm()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // The Alarm group is created alongside the other loaders' work, so it
                            // may be ready before or after them even when this loader was started
                            // later.
                            ISubGroupAlarm = ISubServer.CreateGroup(IDeviceChannel, "Alarm");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    // The worker is local and has no completion handler, so nothing reports back
                    // to the caller when Alarm is ready.
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载复位预留字PC控制点
        /// </summary>
        void InitLoadSubControlPoint()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // ISubGroupControlPoint is written on a pool thread; code on another
                            // thread that reads it right after this loader returns may still see
                            // the old value.
                            ISubGroupControlPoint = ISubServer.CreateGroup(IDeviceChannel, "ControlPoint");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载PLC系统开始称重状态
        /// </summary>
        void InitLoadSystemRun()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // Stores a PC request handshake named SystemRun, made with
                            // CreatePCRequestHandshake rather than CreateGroup, so
                            // IPCRequestHandshakeSystemRun is set instead of a group field.
                            IPCRequestHandshakeSystemRun = ISubServer.CreatePCRequestHandshake(IDeviceChannel, "SystemRun");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    // The pool thread, not the caller's thread, runs the handshake creation, so
                    // the caller continues while it is in progress.
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载称重仓重量信息
        /// </summary>
        void InitLoadSubScaleRealValue()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // If ScaleRealValue cannot be created, the failure is logged after
                            // this loader has already returned, so its caller is never told.
                            ISubGroupScaleRealValue = ISubServer.CreateGroup(IDeviceChannel, "ScaleRealValue");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载码盘实际称重数据信息
        /// </summary>
        void InitLoadSubMeasuringBucketWeighing()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // Wraps the group as the only element of a new one-element array, so
                            // ISubGroupConduitWeighing[0] holds the ConduitWeighing group; if
                            // creation throws, no array is assigned and the field keeps whatever
                            // it held before.
                            ISubGroupConduitWeighing = new ISubGroup[] { ISubServer.CreateGroup(IDeviceChannel, "ConduitWeighing") };
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载暂停信号
        /// </summary>
        void InitLoadPause()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // Pause group; nothing here waits for it, so it is only available once
                            // this worker has finished.
                            ISubGroupPause = ISubServer.CreateGroup(IDeviceChannel, "Pause");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载自动-手动信号状态
        /// </summary>
        void InitLoadAuto_Manual()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // Auto_Manual is loaded by its own worker, independent of Pause, so
                            // either can succeed while the other fails and is logged.
                            ISubGroupAuto_Manual = ISubServer.CreateGroup(IDeviceChannel, "Auto_Manual");
                        }
                        catch (Exception ex)
                        {
                            // Logging a failure here does not undo anything stored by other
                            // loaders; each worker's result stands on its own.
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载PC控制复位PLC
        /// </summary>
        void InitLoadPCControlReset()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // The SystemReset handshake is stored before the PCControlReset group
                            // is requested; if the handshake throws, the group line is skipped,
                            // while a group failure leaves the stored handshake in place.
                            IPCRequestHandshakeSystemReset = ISubServer.CreatePCRequestHandshake(IDeviceChannel, "SystemReset");
                            ISubGroupPCControlReset = ISubServer.CreateGroup(IDeviceChannel, "PCControlReset");
                        }
                        catch (Exception ex)
                        {
                            // One log entry covers either step; only the exception itself tells
                            // whether SystemReset or PCControlReset failed.
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载人工切手动称重信号
        /// </summary>
        void InitLoadManualMeasuringSignal()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // ManualMeasuringSignal group, created on the same IDeviceChannel as
                            // every other loader in this file.
                            ISubGroupManualMeasuringSignal = ISubServer.CreateGroup(IDeviceChannel, "ManualMeasuringSignal");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载报警信号
        /// </summary>
        void InitLoadPCAlarm()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // PCAlarm is a different group from the Alarm group loaded by
                            // InitLoadSubAlarm and is held in its own field, ISubGroupPCAlarm.
                            ISubGroupPCAlarm = ISubServer.CreateGroup(IDeviceChannel, "PCAlarm");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载自动校秤空码盘OPC模式
        /// </summary>
        void InitLoadOPCEmptyBucketCheckScale()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // A PLC request handshake named EmptyBucketCheckScale, made with the
                            // same CreatePLCRepuestHandshake call used for DataUpload and
                            // Abnormal.
                            IPLCRepuestHandshakeEmptyBucketCheckScale = ISubServer.CreatePLCRepuestHandshake(IDeviceChannel, "EmptyBucketCheckScale");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载开振信号
        /// </summary>
        void InitLoadVibrationOpen()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // VibrationOpen and VibrationClose are loaded by separate workers with
                            // no ordering between them, so either field may be set first.
                            ISubGroupVibrationOpen = ISubServer.CreateGroup(IDeviceChannel, "VibrationOpen");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载闭振信号
        /// </summary>
        void InitLoadVibrationClose()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // VibrationClose group; a failure here does not affect VibrationOpen.
                            ISubGroupVibrationClose = ISubServer.CreateGroup(IDeviceChannel, "VibrationClose");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载其他系统参数
        /// </summary>
        void InitLoadOtherSystemParameter()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // OtherSystemParameter group; as in every group loader here, the
                            // assignment is the last step in the try, so a throwing call stores
                            // nothing.
                            ISubGroupOtherSystemParameter = ISubServer.CreateGroup(IDeviceChannel, "OtherSystemParameter");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    // RunWorkerAsync hands DoWork to the thread pool and returns immediately; this
                    // loader never blocks on the group creation.
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载称量超时值
        /// </summary>
        void InitLoadMeasuringTimeout()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // MeasuringTimeout group, requested on the same channel and subserver
                            // as the others; no timeout values are read here.
                            ISubGroupMeasuringTimeout = ISubServer.CreateGroup(IDeviceChannel, "MeasuringTimeout");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    // Started on a brand-new worker, so RunWorkerAsync cannot find it already
                    // busy.
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载机型
        /// </summary>
        void InitLoadMachineType()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // MachineType group; only the field assignment publishes it, and
                            // nothing signals when it is ready.
                            ISubGroupMachineType = ISubServer.CreateGroup(IDeviceChannel, "MachineType");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载空机重量
        /// </summary>
        void InitLoadEmptyMachine()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // EmptyMachine group, stored in ISubGroupEmptyMachine once the
                            // creation call returns.
                            ISubGroupEmptyMachine = ISubServer.CreateGroup(IDeviceChannel, "EmptyMachine");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载打孔方式
        /// </summary>
        void InitLoadBlankingWay()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // BlankingWay group; an exception from the creation call skips the
                            // assignment, so a partly made group is never stored.
                            ISubGroupBlankingWay = ISubServer.CreateGroup(IDeviceChannel, "BlankingWay");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载条码枪扫码计数位
        /// </summary>
        void InitLoadBarcodeCodeScanning()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // BarcodeCodeScanning group, loaded in the background like the rest,
                            // so it does not yet exist when this loader returns.
                            ISubGroupBarcodeCodeScanning = ISubServer.CreateGroup(IDeviceChannel, "BarcodeCodeScanning");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 加载下发异常信号
        /// </summary>
        void InitLoadSubAbnormal()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {
                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            // A PLC request handshake named Abnormal; until the worker runs,
                            // IPLCRepuestHandshakeAbnormal keeps its previous value.
                            IPLCRepuestHandshakeAbnormal = ISubServer.CreatePLCRepuestHandshake(IDeviceChannel, "Abnormal");
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // Logged with the same CustomScale type as the inner catch, so the log type alone
                // does not show whether starting the worker or creating the handshake failed.
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }
    }
}
