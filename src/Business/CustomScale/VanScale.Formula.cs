/*
 * Connects the scale to its PLC over an OPC device channel, reports whether the PLC is connected,
 * and downloads formulas to it through a request/receive handshake. The constructor sets its state
 * flags, picks the channel by its driver identifier, and starts a chain of loaders that subscribe
 * to PLC groups and handshakes, mostly on background threads. Connection changes arrive through
 * the "DeviceState" group and are passed on as ConnectionComplete. A formula download runs as
 * follows: FormulaWrite waits until RequestOFFComplete has set isFormulaReceive, queues per-floor
 * points, starts a 90-second countdown and begins an async write. The write completion, the
 * countdown or the wait timeout then resets isFormulaWrite so the next download can run.
 */
using Common;
using CustomScale.Business.Common.SystemManage.SystemClass;
using CustomScale.Business.CustomModel;
using DriverServiceEx;
using DriverServiceEx.Device;
using DriverServiceEx.ReceiveEvent;
using DeviceServiceEx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace CustomScale.Business.CustomScale
{
    public partial class VanScale
    {
        #region 事件

        /// <summary>
        /// 班包修理状态改变
        /// </summary>
        public event RepairStateProcessChangeEventArgs RepairStateProcessChange;


        /// <summary>
        /// 报警完成
        /// </summary>
        public event DeviceActionEventArgs PCAlarmComplete;
        /// <summary>
        /// 人工配方切手动称重信号
        /// </summary>
        public event ManualMeasuringSignalWriteCompleteEventArgs ManualMeasuringSignalWriteComplete;
        /// <summary>
        /// 保存参数
        /// </summary>
        public event SaveParameterActionEventArgs SaveParameterComplete;
        /// <summary>
        /// 获得浮点数
        /// </summary>
        public event GetDoubleValueEventArgs GetDoubleParameterComplete;

        /// <summary>
        /// 获得布尔值
        /// </summary>
        public event GetBoolenValueEventArgs GetBoolenParameterComplete;
        /// <summary>
        /// 扫描完成
        /// </summary>
        public event DeviceActionEventArgs ScanWriteComplete;
        /// <summary>
        /// 重置码盘完成
        /// </summary>
        public event DeviceActionEventArgs ScanResetBucketNoComplete;
        /// <summary>
        /// 重置扫描标志完成
        /// </summary>
        public event DeviceActionEventArgs ScanResetFlagComplete;
        /// <summary>
        /// PLC设备连接状态
        /// </summary>
        public event ConnectionEventArgs ConnectionComplete;


        /// <summary>
        /// 校秤记录值           
        /// </summary>
        public event DeviceActionEventArgs ScaleCheckRecordData;

        /// <summary>
        /// 系设置开始称重完成  
        /// </summary>
        public event DeviceActionEventArgs SystemResetInitLoadComplete;

        /// <summary>
        /// 仓外自动校秤启动
        /// </summary>
        public event CheckScaleEventArgs EPCCalibrationRunComplete;
        /// <summary>
        /// 仓外自动校秤握手开启
        /// </summary>
        public event DeviceActionEventArgs EPCCalibrationScaleHandShakeOnComplete;
        /// <summary>
        /// 仓外自动校秤重量信号
        /// </summary>
        public event CheckScaleEventArg EPCCalibrationScaleComplete;
        /// <summary>
        /// 仓外自动校秤握手关闭
        /// </summary>
        public event DeviceActionEventArgs EPCCalibrationScaleHandShakeOffComplete;


        #endregion



        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="systemSetting"></param>
        public VanScale(SystemSetting systemSetting)
        {
            // Every gate flag starts as true before any loader runs. For example, isFormulaWrite
            // being true is what lets the first FormulaWrite call past its guard.
            arrLog = new ArrayList();
            isFormulaWrite = true;
            isBucketWeighingRead = true;
            isPCControlReset = true;
            isPause = true;
            isAuto_Manual = true;
            isPCAlarm = true;
            isNextMeasuringFlag = true;
            isManualMeasuringSignal = true;
            isBarcodeCodeScanning = true;
            isManualCalibration = true;
            isCalibrationScaleNo = true;
            Repaircancel = false;
            isRepairSignal = true;
            try
            {
                this.systemSetting = systemSetting;
                // ISubServer and IDeviceChannel are shared by every loader below, so they must be
                // set before any loader is called.
                ISubServer = SubsystemSetting.ISubServer;
                // The channel is matched only by its DriverIdentifier, and FirstOrDefault gives
                // null when nothing matches. InitLoadPLCConnectionState and InitLoadSubFormula
                // read it inside their workers, so a null channel fails there and is logged rather
                // than thrown here.
                IDeviceChannel = SubsystemSetting.IDeviceService.ListItems.Where(x => x.DriverIdentifier == "ServiceOPCNetDA.PLC.OPCNetDevice1.OPCNetDevice1").FirstOrDefault();
                // InitLoadPLCConnectionState and InitLoadSubFormula only start a BackgroundWorker
                // and return. The order of these calls therefore fixes the order in which work
                // starts, not the order in which it finishes, and the subscriptions may not exist
                // yet when the constructor returns.
                InitLoadPLCConnectionState();
                //加载配方信息
                InitLoadSubFormula();
                //加载码盘重量信息
                InitLoadSubBucketWeighing();
                //加载系统测量信号准备信息
                InitLoadSubMeasuringFlag();
                //加载系统准备测量信号
                InitLoadSubNextMeasuringFlag();
                //加载报警信息
                InitLoadSubAlarm();
                //加载复位预留字PC控制点
                InitLoadSubControlPoint();
                //加载PLC系统开始称重状态
                InitLoadSystemRun();
                //加载称重仓重量信息
                InitLoadSubScaleRealValue();
                //加载码盘实际称重数据信息
                InitLoadSubMeasuringBucketWeighing();
                //加载暂停信号
                InitLoadPause();
                //加载自动-手动信号状态
                InitLoadAuto_Manual();
                //加载PC控制复位PLC
                InitLoadPCControlReset();
                //加载人工切手动称重信号
                InitLoadManualMeasuringSignal();
                //加载报警信号
                InitLoadPCAlarm();
                //加载自动校秤空码盘OPC模式
                InitLoadOPCEmptyBucketCheckScale();
                //震动时间
                InitLoadVibrationOpen();
                //震动停止时间
                InitLoadVibrationClose();
                //加载其他系统参数
                InitLoadOtherSystemParameter();
                //加载称量超时值
                InitLoadMeasuringTimeout();
                //下料类型
                InitLoadMachineType();
                //空料是否直接下料       
                InitLoadEmptyMachine();
                //输出组方式                
                InitLoadBlankingWay();
                //条码扫描
                InitLoadBarcodeCodeScanning();
                //班包修理允许信号
                InitLoadAbnormalRepair();
                //班包修理状态标志
                InitLoadRepair();
                //加载下发异常信号                
                InitLoadSubAbnormal();
                //加载仓外自动校秤
                InitLoadCalibrationScale();
            }
            catch (Exception ex)
            {
                // An exception in any loader skips all the loaders after it. The object is still
                // constructed, but the PLC subscriptions those loaders would have made are
                // missing.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                // Leaving here is the same as falling off the end, because the catch is the last
                // statement. Construction ends with whatever loaders ran before the failure.
                return;
            }
        }

        #region 主要方法

        /// <summary>
        /// 加载PLC设备连接状态
        /// </summary>
        private void InitLoadPLCConnectionState()
        {
            try
            {
                // The using block disposes the worker as soon as RunWorkerAsync returns. By then
                // the DoWork handler is already queued and runs on a thread-pool thread.
                using (
                     BackgroundWorker Init = new BackgroundWorker()
                     )
                {
                    Init.DoWork += new DoWorkEventHandler((send, args) =>
                    {
                        try
                        {
                            // The connection-state group is built from the channel point named
                            // "DeviceState". Once DataChanged is attached, every change the server
                            // reports for that group reaches ISubGroupState_DataChanged.
                            GroupState = IDeviceChannel.ListItems.Where(sn => sn.Name == "DeviceState").FirstOrDefault();
                            ISubGroupState = ISubServer.CreateGroup(GroupState);
                            ISubGroupState.DataChanged += ISubGroupState_DataChanged;

                        }
                        catch (Exception ex)
                        {
                            // Errors on the worker thread are logged here and go no further. A
                            // missing "DeviceState" point or channel means connection changes are
                            // never reported.
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                        }
                    });
                    //任务完成事件方法
                    Init.RunWorkerCompleted += new RunWorkerCompletedEventHandler((send, args) =>
                    {
                    });
                    // The method returns right after this call, so ISubGroupState may still be
                    // null for a short time after construction.
                    Init.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 重载订阅读取查询
        /// </summary>
        /// <param name="ItemValues"></param>
        /// <param name="requestHandle"></param>
        private void ISubGroupState_DataChanged(DriverServiceEx.Device.Item[] ItemValues, object requestHandle)
        {
            try
            {
                // A null batch is ignored, and so is a batch with no usable item, so
                // ConnectionComplete keeps whatever value it last reported.
                if (ItemValues != null)
                {
                    foreach (var item in ItemValues)
                    {
                        // Only an item that read successfully and carries client handle 1 is taken
                        // as the connection flag. The loop stops at the first match, so later
                        // items in the same batch are not looked at.
                        if (item.ResultID && item.ClientHandle == 1)
                        {
                            PLCStateChange(item.BooleanValue);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// PLC连接状态
        /// </summary>
        /// <param name="isConnection"></param>
        private void PLCStateChange(bool isConnection)
        {
            try
            {
                // The event is raised only when someone is subscribed. An exception thrown by a
                // subscriber is caught and logged, so it cannot break the driver's DataChanged
                // callback.
                if (ConnectionComplete != null)
                {
                    ConnectionComplete.Invoke(isConnection);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 加载配方信息
        /// </summary>
        private void InitLoadSubFormula()
        {
            try
            {
                using (
                     BackgroundWorker Init = new BackgroundWorker()
                     )
                {
                    Init.DoWork += new DoWorkEventHandler((send, args) =>
                    {
                        try
                        {
                            #region 配方下载

                            // The "FormulaDownLoad" handshake reports each stage of the exchange
                            // through its own event: both points on, PC receive on, PC receive
                            // off, PLC request off, and start off. The handlers attached below are
                            // the only link between those stages and this class.
                            IPLCRepuestHandshakeFormula = ISubServer.CreatePLCRepuestHandshake(IDeviceChannel, "FormulaDownLoad");
                            IPLCRepuestHandshakeFormula.DeviceActionComplete += IPLCRepuestHandshakeFormula_DeviceActionComplete;
                            IPLCRepuestHandshakeFormula.ReceiveOFFComplete += IPLCRepuestHandshakeFormula_ReceiveOFFComplete;
                            IPLCRepuestHandshakeFormula.ReceiveONComplete += IPLCRepuestHandshakeFormula_ReceiveONComplete;
                            IPLCRepuestHandshakeFormula.RequestOFFComplete += IPLCRepuestHandshakeFormula_RequestOFFComplete;
                            IPLCRepuestHandshakeFormula.StartOFFComplete += IPLCRepuestHandshakeFormula_StartOFFComplete;
                            // The "Formula" group carries the per-floor formula points.
                            // GroupFormula keeps its DeviceGroup so FormulaWrite can find points
                            // by name, and AsyncWriteComplete reports the result of each download.
                            ISubGroupFormula = ISubServer.CreateGroup(IDeviceChannel, "Formula");
                            ISubGroupFormula.AsyncWriteComplete += ISubGroupFormula_AsyncWriteComplete;
                            GroupFormula = ISubGroupFormula.DeviceGroup;

                            //配方操作倒计时90秒
                            DountdownFormula = new Dountdown(90);
                            // The countdown is created once and reused by every download.
                            // FormulaWrite cancels and restarts it before each write, so a
                            // download that gets no write completion within 90 seconds ends in
                            // DountdownFormula_TimeElapsedComplete.
                            DountdownFormula.TimeElapsedComplete += DountdownFormula_TimeElapsedComplete;
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                        }
                    });
                    //任务完成事件方法
                    Init.RunWorkerCompleted += new RunWorkerCompletedEventHandler((send, args) =>
                    {
                    });
                    Init.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // This catch only sees failures in creating or starting the worker. Failures while
                // building the handshake or group are logged inside DoWork, and the fields then
                // stay unset.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 下载配方当PLC点位同时ON
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        private void IPLCRepuestHandshakeFormula_DeviceActionComplete(object ActionEventArgs)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC 配方下载点位同时ON");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);

                arrLog = new ArrayList();
                arrLog.Add("开始写入PC 配方交握 TRUE");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);

                // The PLC has raised its formula points, so the PC answers by setting its receive
                // point. ReceiveONComplete reports when that write has finished.
                FormulaPCHandShake(true);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }

        }
        /// <summary>
        /// PC 配方写值True或False
        /// </summary>
        /// <param name="value"></param>
        public void FormulaPCHandShake(bool value)
        {
            try
            {
                // True sets the PC receive point and false clears it. Neither call waits: the
                // result comes back through ReceiveONComplete or ReceiveOFFComplete.
                if (value)
                {
                    IPLCRepuestHandshakeFormula.ReceiveON();
                }
                else
                {
                    IPLCRepuestHandshakeFormula.ReceiveOFF();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }


        }
        /// <summary>
        /// PC 配方写值True
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        private void IPLCRepuestHandshakeFormula_ReceiveONComplete(object ActionEventArgs)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 配方下载信号开始写入 True 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);

                // Subscribers are told that the PC's receive point is now on, so they can go on
                // with their part of the exchange.
                if (FormulaReceiveONComplete != null)
                {
                    FormulaReceiveONComplete.Invoke();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// 读取PLC配方状态
        /// </summary>
        public void GetFormulaPLCRepuest()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 配方下载 Requst OFF");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);

                // Asks the PLC for its formula request state; when the request reads off,
                // RequestOFFComplete raises FormulaRequestComplete so the caller can go on with the
                // next download.
                IPLCRepuestHandshakeFormula.GetRequestOFF();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// 读取PLC 配方为关闭（可继续下载）
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        private void IPLCRepuestHandshakeFormula_RequestOFFComplete(object ActionEventArgs)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 配方下载 Requst OFF Complete,开始写入PC 配方交握OFF");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);

                // This is the only place shown that sets isFormulaReceive. FormulaWrite's wait
                // loop polls this flag every second, and ISubGroupFormula_AsyncWriteComplete
                // clears it again, so each download needs a fresh request-off from the PLC.
                isFormulaReceive = true;
                if (FormulaRequestComplete != null)
                {
                    FormulaRequestComplete.Invoke();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// PC下载配方完成，当PC 交握由True 改为false
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        private void IPLCRepuestHandshakeFormula_ReceiveOFFComplete(object ActionEventArgs)
        {

            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 配方下载信号开始写入 False 成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// PC配方操作异常
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        private void IPLCRepuestHandshakeFormula_StartOFFComplete(object ActionEventArgs)
        {
        }

        /// <summary>
        /// 配方写入完成：全部点位成功时触发FormulaAutoWriteComplete
        /// </summary>
        /// <param name="ItemValues"></param>
        /// <param name="requestHandle"></param>
        private void ISubGroupFormula_AsyncWriteComplete(DriverServiceEx.Device.Item[] ItemValues, object requestHandle)
        {
            try
            {
                // Reopening the gate, clearing the receive flag and cancelling the countdown
                // happen before the result is checked. This means a failed write also frees the
                // next FormulaWrite call and stops the 90-second timeout from firing afterwards.
                isFormulaWrite = true;
                isFormulaReceive = false;
                DountdownFormula.CancelToken();
                // Success needs a non-null array in which no item has a false ResultID. For
                // example, three items with one failed give a count of 1, so the failure is logged
                // and FormulaAutoWriteComplete is not raised. An empty array counts as success.
                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    WriteInfoLog("写入配方信息", "写入成功");
                    if (FormulaAutoWriteComplete != null)
                    {
                        FormulaAutoWriteComplete.Invoke();
                    }
                }
                else
                {
                    WriteInfoLog("写入配方信息", "写入失败");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 配方操作倒计时到：PLC未响应
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        private void DountdownFormula_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                // The countdown ran out without a write completion. The gate is reopened and
                // FormulaPDConnectionComplete reports false, but isFormulaReceive is left as it
                // is.
                isFormulaWrite = true;
                // This entry goes to the "CCLog" log instead of the per-channel log used by the
                // two-argument overload.
                WriteInfoLog("写入配方信息", "PLC没有响应,配方操作倒计时结束", "CCLog");
                if (FormulaPDConnectionComplete != null)
                {
                    FormulaPDConnectionComplete.Invoke(false);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 写入记录日志
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        private void WriteInfoLog(string title, string content)
        {
            // The default log name is the channel name with its line number appended, which is the
            // same name the other log calls in this class use.
            WriteInfoLog(title, content, IDeviceChannel.Name + IDeviceChannel.LineNo);
        }

        /// <summary>
        /// 写入记录日志
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        /// <param name="logName">日志名</param>
        private void WriteInfoLog(string title, string content, string logName)
        {
            try
            {
                ArrayList arrInfo = new ArrayList();
                // The title and content are joined with a colon into a single entry, so each call
                // writes one line.
                arrInfo.Add(title + ":" + content);
                Log.GetIns().WriteReadmeLog(arrInfo, Log.LogType.VISIT, logName);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 写入配方信息
        /// </summary>
        /// <param name="listBucketFormulas">配方</param>
        /// <param name="ManualMeasuringFlag">是否开启手动称量</param>
        public void FormulaWrite(List<FormulaDetailModel> listBucketFormulas, int ManualMeasuringFlag)
        {
            try
            {
                // A call that arrives while isFormulaWrite is not true is only logged and then
                // dropped. The request is not queued, so the caller has to send it again later.
                if (isFormulaWrite != true)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入配方信息过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);
                    return;
                }
                // The list is kept in a field because the task below reads
                // this.listBucketFormulas, not the parameter. A second call that gets past the
                // guard would therefore replace the list a running task is about to write.
                this.listBucketFormulas = listBucketFormulas;
                // A null list writes nothing and leaves the gate open.
                if (this.listBucketFormulas == null)
                {
                    isFormulaWrite = true;
                    return;
                }

                // The wait and the write run on a task, so the caller is not blocked for up to 90
                // one-second sleeps. Results come back only through the events raised inside the
                // task.
                Task task = new Task(() =>
                {
                try
                {
                    DateTime waitStartTime = DateTime.Now;
                    bool isWaiting = true;
                    while (isWaiting)
                    {
                        // The PLC has released the formula area once RequestOFFComplete has set
                        // isFormulaReceive. The handshake must also exist, because
                        // InitLoadSubFormula creates it on a background worker.
                        if (isFormulaReceive == true && IPLCRepuestHandshakeFormula != null)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("PLC已退出配方操作,开始写入新的配方");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);
                            isWaiting = false;
                            isContinueFormulaAsyncWrite = true;
                            WriteInfoLog("写入配方信息", "开始写入");
                        }
                        else
                        {                            
                            // Every poll that finds the PLC not ready writes this entry, so a full
                            // timeout leaves about 90 of them in the log.
                            WriteInfoLog("写入配方信息", "开始写入[PLC还未确认响应]");
                            #region 超时自动退出
                            // Elapsed time is measured from waitStartTime, taken when the task starts,
                            // so with the one-second sleep the PLC gets about 90 polls before the
                            // write is abandoned.
                            double elapsedSeconds = (DateTime.Now - waitStartTime).TotalSeconds;
                            if (elapsedSeconds >= 90)
                            {
                                // On timeout the gate is reopened, the later write is skipped
                                // through isContinueFormulaAsyncWrite, the countdown is cancelled
                                // and FormulaPDConnectionComplete reports false. After that, break
                                // leaves the loop before the sleep.
                                isFormulaWrite = true;
                                arrLog = new ArrayList();
                                arrLog.Add("PLC没有响应(配方替换操作等待倒计时20S)");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);
                                isContinueFormulaAsyncWrite = false;
                                DountdownFormula.CancelToken();
                                if (FormulaPDConnectionComplete != null)
                                {
                                    FormulaPDConnectionComplete.Invoke(false);
                                }
                                isWaiting = false;
                                break;
                            }
                            #endregion
                        }
                        // The one-second sleep sets the polling rate and, together with the
                        // 90-second limit, the maximum wait.
                        Thread.Sleep(1000);
                    }

                    #region 写入配方

                    // This flag is true only when the wait loop saw the PLC ready. It is false
                    // after a timeout, so in that case nothing is queued or written.
                    if (isContinueFormulaAsyncWrite == true)
                    {
                        #region Data
                        // Each formula fills the points for its own floor. The point name is a
                        // fixed prefix plus FloorNum, so FloorNum 3 fills "Name3", "Code3",
                        // "Standard3" and so on. If no point has that name, FirstOrDefault passes
                        // null to AddWriteItem.
                        foreach (var item in this.listBucketFormulas)
                        {

                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);
                            //写入配方名
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "Name" + item.FloorNum).FirstOrDefault(), item.FormulaName);
                            //写入配方码
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "Code" + item.FloorNum).FirstOrDefault(), item.FormulaNo);
                            //写入料仓名
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "SiloName" + item.FloorNum).FirstOrDefault(), item.BucketName);
                            //写入料仓码
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "SiloCode" + item.FloorNum).FirstOrDefault(), item.BucketNo);

                            //称量模式
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "TareModel" + item.FloorNum).FirstOrDefault(), item.TareModel);
                            //给料时间
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "OutShortTime" + item.FloorNum).FirstOrDefault(), item.OutShortTime);
                            //给料时间
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "OutShortTimeEnd" + item.FloorNum).FirstOrDefault(), item.OutShortTime);

                            //给定值
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "Standard" + item.FloorNum).FirstOrDefault(), item.Standard);
                            //正超差范围
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "MaximumMargin" + item.FloorNum).FirstOrDefault(), item.PlusTolerance);
                            //负超差范围
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "MinimumMargin" + item.FloorNum).FirstOrDefault(), item.NegativeTolerance);
                            //预报差范围
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "AllowanceMargin" + item.FloorNum).FirstOrDefault(), item.EarlyWarning);

                            //高频流量
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "FlowFast" + item.FloorNum).FirstOrDefault(), item.HFFlow);
                            //中频流量
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "FlowMedium" + item.FloorNum).FirstOrDefault(), item.IFFFlow);
                            //低频流量
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "FlowSlow" + item.FloorNum).FirstOrDefault(), item.LFFLow);
                            //极低频流量
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "FlowExtreme" + item.FloorNum).FirstOrDefault(), item.ELFFlow);

                            //高频称量数
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "CellFast" + item.FloorNum).FirstOrDefault(), item.HFNumber);
                            //中频称量数
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "CellMedium" + item.FloorNum).FirstOrDefault(), item.IFFNumber);
                            //低频称量数
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "CellSlow" + item.FloorNum).FirstOrDefault(), item.LFNumber);
                            //极低频称量数
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "CellExtreme" + item.FloorNum).FirstOrDefault(), item.ELFNumber);

                            //自动排除
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "AutoClean" + item.FloorNum).FirstOrDefault(), item.AutoExclude);
                            //空称量超时
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "EmptyOverTime" + item.FloorNum).FirstOrDefault(), item.EmptyNumber);

                            //除尘
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "DustRemoval" + item.FloorNum).FirstOrDefault(), item.DustRemoval);
                            //除尘时间t2
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "Dedusttime" + item.FloorNum).FirstOrDefault(), item.DedustTime);
                            //振动器选择
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "Vibration" + item.FloorNum).FirstOrDefault(), item.VibrationChoose);

                            //动态调整
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "Hypertension" + item.FloorNum).FirstOrDefault(), item.DynamicAdjustment);
                            //动态上限超差
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "HypertensionInterest" + item.FloorNum).FirstOrDefault(), item.AddTolerance);
                            //动态下限超差
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "SubpressureInterest" + item.FloorNum).FirstOrDefault(), item.SubtractTolerance);

                            //称量百分比                            
                            ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "WeightPercent" + item.FloorNum).FirstOrDefault(), item.WeightPercent);
                            //手动称量
                            if (ManualMeasuringFlag == 1)
                            {
                                // A ManualMeasuringFlag of 1 forces manual weighing on every floor
                                // in this download, whatever each item holds.
                                ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "ManualMeasuring" + item.FloorNum).FirstOrDefault(), 1);
                            }
                            else
                            {
                                // With any other flag value, each floor gets its own
                                // item.ManualMeasuring. For example, a flag of 0 and an item value
                                // of 0 write 0.
                                ISubGroupFormula.AddWriteItem(GroupFormula.ListItems.Where(sn => sn.Name == "ManualMeasuring" + item.FloorNum).FirstOrDefault(), item.ManualMeasuring);
                            }

                        }
                        #endregion
                        //开启配方操作倒计时
                        DountdownFormula.CancelToken();
                        // The countdown was just cancelled and is restarted here, so the 90-second
                        // window starts now. It ends either with the write completion, which
                        // cancels it, or with DountdownFormula_TimeElapsedComplete.
                        DountdownFormula.Countdown();
                        WriteInfoLog("写入配方信息", "开始写入(配方替换倒计时20秒已开启)", "CCLog");
                        StartWriteTime = DateTime.Now;
                        arrLog = new ArrayList();                        
                        arrLog.Add("执行写入");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.VISIT, IDeviceChannel.Name + IDeviceChannel.LineNo);

                        // Any async write still pending on the group is cancelled before this
                        // download's write starts.
                        if (ISubGroupFormula != null)
                        {
                            ISubGroupFormula.CancelAsyncWrite();
                        }
                        // The download is sent by writing true to the "FormulaHandshake" point.
                        // Its outcome arrives in ISubGroupFormula_AsyncWriteComplete, which
                        // reopens the gate, clears isFormulaReceive and stops the countdown.
                        ISubGroupFormula.AsyncWrite(GroupFormula.ListItems.Where(sn => sn.Name == "FormulaHandshake").FirstOrDefault(), true);

                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // A failed write reopens the gate and raises FormulaPDConnectionComplete with
                    // false, as the timeout does.
                    isFormulaWrite = true;
                    Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                    if (FormulaPDConnectionComplete != null)
                    {
                        FormulaPDConnectionComplete.Invoke(false);
                    }
                }
                });
                // FormulaWrite returns as soon as the task is scheduled. The wait, the write and
                // any failure are reported later, from the task's thread or from the driver's
                // callbacks.
                task.Start();
            }
            catch (Exception ex)
            {
                // Only exceptions thrown before the task starts land here; exceptions inside the
                // task body are handled by the task's own catch.
                isFormulaWrite = true;
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                return;
            }
        }
        #endregion
    }
}
