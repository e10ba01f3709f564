/*
 * Runs three kinds of PLC exchange for one VanScale channel: the calibration handshake with its
 * data group, a save and restore of abnormal points across four groups, and a single repair
 * signal. Three init methods create the device groups, the handshake and the countdowns on a
 * background worker and wire their completion events to the handlers here, so they must have run
 * before any public method is used. Each public entry point starts its device work on a Task and
 * returns at once, and results come back through AsyncReadComplete or AsyncWriteComplete handlers
 * that raise this class's events. The flags isManualCalibration, isCalibrationScaleNo and
 * isRepairSignal are true when idle and false while a request is in flight, and a call made
 * meanwhile is logged and dropped. The abnormal-point handlers chain the groups M, D, R and T in
 * turn and repeat a failed group until Repaircancel is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using Common;
using DriverServiceEx.Handshake;
using DriverServiceEx.ReceiveEvent;
using DeviceServiceEx.NetWork.ReceiveEvent;
using DeviceServiceEx;
using DriverServiceEx;
using DriverServiceEx.Device;

namespace CustomScale.Business.CustomScale
{
    /// <summary>
    /// 行车秤信号交换
    /// </summary>
    public partial class VanScale
    {
        #region 磅秤校秤 交握

        /// <summary>
        /// Creates the "AutoCheck" data group, the "AutoCheckRun" request handshake and two
        /// countdowns, and subscribes the handlers below. These fields are assigned only inside
        /// DoWork, so the calibration methods depend on that work having finished before they are
        /// called.
        /// </summary>
        void InitLoadCalibrationScale()
        {
            try
            {
                // RunWorkerAsync returns at once, so this method finishes before the group,
                // handshake and countdowns below are assigned.
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {


                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            #region 自动较秤 
                            {


                                // One group serves both the manual calibration write and the
                                // station-number read, and the two are told apart only by whether
                                // its write event or its read event fires.
                                CalibrationScaleReceiveGroup = ISubServer.CreateGroup(IDeviceChannel, "AutoCheck");
                                #region 订阅分组事件
                                CalibrationScaleReceiveGroup.AsyncWriteComplete += CalibrationScaleReceiveGroup_AsyncWriteComplete;
                                CalibrationScaleReceiveGroup.AsyncReadComplete += CalibrationScaleReceiveGroup_AsyncReadComplete;
                                #endregion
                                // The handshake reports each stage of the exchange through the
                                // four events below. The order is DeviceActionComplete, then
                                // ReceiveONComplete, then RequestOFFComplete, then
                                // ReceiveOFFComplete, and the PC's ReceiveON, GetRequestOFF and
                                // ReceiveOFF calls move it from one stage to the next.
                                IPLCRepuestHandshakeAutoCheck = ISubServer.CreatePLCRepuestHandshake(IDeviceChannel, "AutoCheckRun");



                                IPLCRepuestHandshakeAutoCheck.DeviceActionComplete += IPLCRepuestHandshakeAutoCheck_DeviceActionComplete;
                                IPLCRepuestHandshakeAutoCheck.ReceiveOFFComplete += IPLCRepuestHandshakeAutoCheck_ReceiveOFFComplete;
                                IPLCRepuestHandshakeAutoCheck.ReceiveONComplete += IPLCRepuestHandshakeAutoCheck_ReceiveONComplete;
                                IPLCRepuestHandshakeAutoCheck.RequestOFFComplete += IPLCRepuestHandshakeAutoCheck_RequestOFFComplete;
                                // This countdown is created with 2 and started in
                                // ReceiveONComplete. When it elapses,
                                // EPCCalibrationScaleHandShakeOnComplete is raised.
                                DountdownCalibrationScale = new Dountdown(2);
                                DountdownCalibrationScale.TimeElapsedComplete += DountdownCalibrationScale_TimeElapsedComplete;
                                // This countdown is created with 90 and guards the station-number
                                // read. It starts with each AsyncRead and stops in the
                                // read-complete handler, and if it elapses first, the read is sent
                                // again.
                                DountdownCalibrationScaleNo = new Dountdown(90);
                                DountdownCalibrationScaleNo.TimeElapsedComplete += DountdownCalibrationScaleNo_TimeElapsedComplete;

                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    // The completion callback is empty, so a setup failure is visible only through
                    // the error log written in DoWork.
                    InitLoadWork.RunWorkerCompleted += (send, args) =>
                    {

                    };
                    InitLoadWork.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        } 
        #endregion

        #region 磅秤手工较秤
        /// <summary>
        /// 磅秤较秤 数据写入
        /// </summary>
        /// <param name="dicValue"></param>
        public void MManualCalibrationWrite(Dictionary<int, double> dicValue)
        {
            try
            {
                // isManualCalibration true means no calibration write is pending. While one is
                // pending, the request is logged and discarded rather than queued, so the caller
                // must send it again after EPCCalibrationRunComplete or after a failure.
                if (!isManualCalibration)
                {
                    arrLog = new ArrayList();

                    arrLog.Add("获写入自动较秤信号过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, TypeHelper.GetIns().GetDescription<global::CustomScale.Business.Common.SystemManage.SystemEnum.LogTypeEnum>(global::CustomScale.Business.Common.SystemManage.SystemEnum.LogTypeEnum.ManualMeasuring));

                    return;
                }

                #region 开启线程 顺序写入


                // Each key is a ClientHandle of the "AutoCheck" group (1 function flag, 2 hopper, 4 set
                // weight) and only those items are written; isManualCalibration is set back to true
                // in the write-complete handler or in a catch.
                Task t = new Task(() =>
                 {
                     try
                     {
                         isManualCalibration = false;
                         foreach (KeyValuePair<int, double> item in dicValue)
                         {
                             // Values are staged on the group items before the write so that
                             // AsyncWrite below sends them. For example, with dicValue {1: 1, 4:
                             // 250.5}, only the items with ClientHandle 1 and 4 are written, and
                             // an empty dictionary stages nothing and selects no items.
                             CalibrationScaleReceiveGroup.DeviceGroup.SetItem(item.Key, item.Value);
                         }
                         CalibrationScaleReceiveGroup.AsyncWrite(CalibrationScaleReceiveGroup.DeviceGroup.ListItems.Where(w => dicValue.ContainsKey(w.ClientHandle)).ToArray(), CalibrationScaleReceiveGroup.DeviceGroup.TransactionID);
                     }
                     catch (Exception ex)
                     {
                         isManualCalibration = true;
                         Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                     }
                 });
                t.Start();
                #endregion

            }
            catch (Exception ex)
            {
                isManualCalibration = true;
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }


        }

        /// <summary>
        /// 较秤分组 异步写入完成
        /// </summary>
        /// <param name="ItemValues"></param>
        /// <param name="requestHandle"></param>
        void CalibrationScaleReceiveGroup_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The busy flag is cleared before the result is checked, so a failed write also
                // allows the next call; EPCCalibrationRunComplete runs only when every item's ResultID is true.
                isManualCalibration = true;
                // A null item array counts as a failure: nothing is logged to the readme and no
                // event is raised, so a caller waiting on EPCCalibrationRunComplete hears nothing.
                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入自动较秤信号 ON 成功");
                    Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, TypeHelper.GetIns().GetDescription<global::CustomScale.Business.Common.SystemManage.SystemEnum.LogTypeEnum>(global::CustomScale.Business.Common.SystemManage.SystemEnum.LogTypeEnum.ManualMeasuring));

                    // Listeners learn only that every item was written; neither the values nor the
                    // item array are passed on.
                    if (EPCCalibrationRunComplete != null)
                        EPCCalibrationRunComplete();
                }
               

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        #region 交握事件
        /// <summary>
        /// Step 1 of the handshake: the handshake object has seen the PLC's request, and the PC
        /// answers with ReceiveON, whose completion arrives in
        /// IPLCRepuestHandshakeAutoCheck_ReceiveONComplete.
        /// </summary>
        void IPLCRepuestHandshakeAutoCheck_DeviceActionComplete(object ActionEventArgs)
        {
            try
            {
               

                arrLog = new ArrayList();
                arrLog.Add("PLC 磅秤校秤点位同时ON");
                Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);

                arrLog = new ArrayList();
                arrLog.Add("开始写入PC 磅秤校秤点交握 TRUE");
                Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);

               

                // The null check covers a handshake that InitLoadCalibrationScale has not yet
                // created. In that case nothing is sent and the exchange goes no further.
                if (IPLCRepuestHandshakeAutoCheck != null)
                    IPLCRepuestHandshakeAutoCheck.ReceiveON();


            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }
        /// <summary>
        /// Step 2: once the PC receive point is on, the countdown runs before the On-complete event
        /// is raised. If there is no countdown, the exchange goes straight into the request-off
        /// sequence.
        /// </summary>
        void IPLCRepuestHandshakeAutoCheck_ReceiveONComplete(object ActionEventArgs)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 磅秤校秤点信号开始写入 True 成功");
                Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
                if (DountdownCalibrationScale != null)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("磅秤校秤 倒计时 2s");
                    Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
                    // The countdown's elapse handler raises
                    // EPCCalibrationScaleHandShakeOnComplete, so listeners hear of the open
                    // handshake only after this wait.
                    DountdownCalibrationScale.Start();
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("磅秤较秤 异常");
                    Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
                    // Without a countdown, no On-complete event can be raised, so the handshake is
                    // led directly into its OFF sequence, which ends in ReceiveOFFComplete.
                    MGetPLCRepuestHandshakeCalibrationScaleRequestOFF();
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// Handshake step 3: the PLC has dropped its request, so the PC drops its receive point;
        /// ReceiveOFFComplete then raises EPCCalibrationScaleHandShakeOffComplete.
        /// </summary>
        void IPLCRepuestHandshakeAutoCheck_RequestOFFComplete(object ActionEventArgs)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 较秤 Requst OFF Complete,开始写入PC 交握OFF");
                Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
                // The null check leaves the receive point untouched when no handshake exists, and
                // then ReceiveOFFComplete never runs.
                if (IPLCRepuestHandshakeAutoCheck != null)
                    IPLCRepuestHandshakeAutoCheck.ReceiveOFF();
            }
            catch (Exception ex)
            {

                // Unlike the other handlers, which log the error, this one passes the exception
                // back to whoever raised RequestOFFComplete.
                throw;
            }
        }

        /// <summary>
        /// 获取PLC 磅秤较秤 Requst OFF Complete 信号
        /// </summary>
        public void MGetPLCRepuestHandshakeCalibrationScaleRequestOFF()
        {
            // This public method lets outside code move the handshake on after
            // EPCCalibrationScaleHandShakeOnComplete through GetRequestOFF. ReceiveONComplete also
            // calls it when the countdown is missing.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 磅秤较秤 Requst OFF Complete,开始写入PC 交握OFF");
                Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
                if (IPLCRepuestHandshakeAutoCheck != null)
                    IPLCRepuestHandshakeAutoCheck.GetRequestOFF();
            }
            catch (Exception ex)
            {

                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }


        /// <summary>
        /// Final step: the PC receive point is off, and EPCCalibrationScaleHandShakeOffComplete
        /// tells listeners that the calibration handshake has closed.
        /// </summary>
        void IPLCRepuestHandshakeAutoCheck_ReceiveOFFComplete(object ActionEventArgs)
        {
            try
            {
                
               
                arrLog = new ArrayList();
                arrLog.Add("PC 较秤信号开始写入 False 成功");
                Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
               

                if (EPCCalibrationScaleHandShakeOffComplete != null)
                    EPCCalibrationScaleHandShakeOffComplete();

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }



        #endregion

        #endregion

        #region  等待PLC 信号
        /// <summary>
        /// When the 2-step wait ends, EPCCalibrationScaleHandShakeOnComplete is raised; the handshake stays open until GetRequestOFF is
        /// called.
        /// </summary>
        void DountdownCalibrationScale_TimeElapsedComplete(object[] ActionEventArgs)
        {
            // The elapse handler only logs and raises the event. It does not restart the countdown
            // or touch the handshake, so the exchange then waits for
            // MGetPLCRepuestHandshakeCalibrationScaleRequestOFF.
            try
            {
                
                
                arrLog = new ArrayList();
                arrLog.Add("磅秤较秤点 时间到");
                Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
                if (EPCCalibrationScaleHandShakeOnComplete != null)
                    EPCCalibrationScaleHandShakeOnComplete();

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }
        #endregion


        #region 获取秤位号
        /// <summary>
        /// 获取秤位号
        /// </summary>
        public void MGetCalibrationScaleNo()
        {
            try
            {
                // isCalibrationScaleNo true means no station-number read is in flight, and a call
                // made during a read is logged and dropped. The timeout handler sets the flag to
                // true before it retries, so that the retry gets past this check.
                if (!isCalibrationScaleNo)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("读取称位较秤工位号中........");
                    Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);

                    return;
                }
                Task t = new Task(() =>
                   {
                       try
                       {
                           arrLog = new ArrayList();
                           arrLog.Add("开始获取较秤工位号");
                           Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
                           // The flag is cleared inside the task. AsyncReadComplete, the timeout
                           // handler or one of the catches below sets it back to true.
                           isCalibrationScaleNo = false;
                           // The countdown starts before the read, so a read that never completes
                           // still ends in DountdownCalibrationScaleNo_TimeElapsedComplete, which
                           // sends it again.
                           DountdownCalibrationScaleNo.Start();
                           CalibrationScaleReceiveGroup.AsyncRead(null, CalibrationScaleReceiveGroup.DeviceGroup.TransactionID);


                           // This log marks only that the read was sent. The values arrive later
                           // in CalibrationScaleReceiveGroup_AsyncReadComplete.
                           arrLog = new ArrayList();
                           arrLog.Add("较秤工位号结束");
                           Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
                       }
                       catch (Exception ex)
                       {
                           isCalibrationScaleNo = true;
                           Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                       }

                   });
                t.Start();
            }
            catch (Exception ex)
            {
                isCalibrationScaleNo = true;
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }


        /// <summary>
        /// Reads the station number from item 5 and the weight from item 3 of the "AutoCheck" group
        /// and passes both to EPCCalibrationScaleComplete.
        /// </summary>
        void CalibrationScaleReceiveGroup_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The timeout is stopped first so that it cannot retry a read that has already
                // answered. As a result, a read that answered with failures ends here and is not
                // sent again.
                DountdownCalibrationScaleNo.Stop();
                // The flag is cleared even when the read failed, but EPCCalibrationScaleComplete is raised only when every
                // item succeeded.
                isCalibrationScaleNo = true;
                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("读取秤位成功");
                    Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
                    // Raw values are divided by ten to the power of their DecimalDigit.
                    // DecimalValue 35 with DecimalDigit 1 gives 3.5, which the Int32 cast
                    // truncates to station 3, while the weight keeps its fraction: 12345 with
                    // DecimalDigit 2 gives 123.45.
                    Int32 CalibrationScaleNo = (Int32)(ItemValues.Where(w => w.ClientHandle == 5).FirstOrDefault().DecimalValue / Math.Pow(10, ItemValues.Where(w => w.ClientHandle == 5).FirstOrDefault().DecimalDigit));
                    //重量
                    double weight = ItemValues.Where(w => w.ClientHandle == 3).FirstOrDefault().DecimalValue / Math.Pow(10, ItemValues.Where(w => w.ClientHandle == 3).FirstOrDefault().DecimalDigit);

                    if (EPCCalibrationScaleComplete != null)
                        EPCCalibrationScaleComplete(CalibrationScaleNo, weight);
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// Runs when no read answer has arrived within the countdown. It frees both busy flags,
        /// including isBucketWeighingRead, which is kept elsewhere in the class, and calls
        /// MGetCalibrationScaleNo again, so the read repeats until an answer comes back.
        /// </summary>
        void DountdownCalibrationScaleNo_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                isBucketWeighingRead = true;
                isCalibrationScaleNo = true;
                arrLog = new ArrayList();
                arrLog.Add("获取较秤工位号,超时");
                Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);
                // Without the flag reset above, this call would return at its guard, and no
                // further read would be sent.
                MGetCalibrationScaleNo();
                
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        } 
        #endregion

        #region 异常点位

        /// <summary>
        /// Creates the four abnormal-point groups, "AbnormalRepair_M", "_D", "_R" and "_T". Each
        /// gets a read handler that saves to the INI file and continues the save chain, and a write
        /// handler that continues the restore chain.
        /// </summary>
        void InitLoadAbnormalRepair()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {


                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            #region 异常点位 

                            ISubGroupAbnormalRepairM = ISubServer.CreateGroup(IDeviceChannel, "AbnormalRepair_M");
                            ISubGroupAbnormalRepairM.AsyncReadComplete += ISubGroupAbnormalRepairM_AsyncReadComplete;
                            ISubGroupAbnormalRepairM.AsyncWriteComplete += ISubGroupAbnormalRepairM_AsyncWriteComplete;
                            ISubGroupAbnormalRepairD = ISubServer.CreateGroup(IDeviceChannel, "AbnormalRepair_D");
                            ISubGroupAbnormalRepairD.AsyncReadComplete += ISubGroupAbnormalRepairD_AsyncReadComplete;
                            ISubGroupAbnormalRepairD.AsyncWriteComplete += ISubGroupAbnormalRepairD_AsyncWriteComplete;
                            ISubGroupAbnormalRepairR = ISubServer.CreateGroup(IDeviceChannel, "AbnormalRepair_R");
                            ISubGroupAbnormalRepairR.AsyncReadComplete += ISubGroupAbnormalRepairR_AsyncReadComplete;
                            ISubGroupAbnormalRepairR.AsyncWriteComplete += ISubGroupAbnormalRepairR_AsyncWriteComplete;
                            ISubGroupAbnormalRepairT = ISubServer.CreateGroup(IDeviceChannel, "AbnormalRepair_T");
                            ISubGroupAbnormalRepairT.AsyncReadComplete += ISubGroupAbnormalRepairT_AsyncReadComplete;
                            ISubGroupAbnormalRepairT.AsyncWriteComplete += ISubGroupAbnormalRepairT_AsyncWriteComplete;
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerCompleted += (send, args) =>
                    {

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
        /// Called with "M", this starts the save chain, and each read-complete handler then reads
        /// the next group, so one call saves all four. Called with a later letter, the chain starts
        /// from that group.
        /// </summary>
        public void ReadAbnormalRepair(string strAddressType)
        {
            try
            {
                // Repaircancel is checked on every step, including each retry, so setting it stops
                // a running chain or a failing retry loop at its next call.
                if (Repaircancel == true)
                    return;
                
                    Task t = new Task(() =>
                    {
                        // Any value other than "M", "D" or "R", including null, reads the T group.
                        switch (strAddressType)
                        {
                            case "M":
                                // Every group is read with a null item argument, and its read
                                // handler then stores every item that comes back.
                                ISubGroupAbnormalRepairM.AsyncRead(null, ISubGroupAbnormalRepairM.DeviceGroup.TransactionID);
                                break;
                            case "D":
                                ISubGroupAbnormalRepairD.AsyncRead(null, ISubGroupAbnormalRepairD.DeviceGroup.TransactionID);
                                break;
                            case "R":
                                ISubGroupAbnormalRepairR.AsyncRead(null, ISubGroupAbnormalRepairR.DeviceGroup.TransactionID);
                                break;

                            default:
                                ISubGroupAbnormalRepairT.AsyncRead(null, ISubGroupAbnormalRepairT.DeviceGroup.TransactionID);
                                break;
                        }
                    });
                    t.Start();
                
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 异常点位写入
        /// </summary>
        /// <param name="strAddressType"></param>
        public void WriteAbnormalRepair(string strAddressType)
        {
            try
            {
                // Restore counterpart of ReadAbnormalRepair: PLC points are written from the
                // LocalRunX dictionaries group by group, and a call with "M" runs all four through
                // the write-complete handlers.
                if (Repaircancel == true)
                    return;
                Task t = new Task(() =>
                {
                try
                {
                    // As in ReadAbnormalRepair, any string that is not "M", "D" or "R", including
                    // null, falls to the default branch and writes the T group.
                    switch (strAddressType)
                    {
                        case "M":

                            #region M

                            // Item handles 1 to 16 must match the item order of the
                            // "AbnormalRepair_M" group; a missing key in DicWeightM throws inside
                            // the task, where the catch below logs it, and the chain stops.
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(1, LocalRunX.GetInstance().DicWeightM["C1.X000"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(2, LocalRunX.GetInstance().DicWeightM["B2.X004"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(3, LocalRunX.GetInstance().DicWeightM["B2.X005"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(4, LocalRunX.GetInstance().DicWeightM["C1.X005"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(5, LocalRunX.GetInstance().DicWeightM["C1.X006"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(6, LocalRunX.GetInstance().DicWeightM["C1.X007"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(7, LocalRunX.GetInstance().DicWeightM["C1.Y000"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(8, LocalRunX.GetInstance().DicWeightM["C1.Y001"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(9, LocalRunX.GetInstance().DicWeightM["C1.Y002"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(10, LocalRunX.GetInstance().DicWeightM["C1.Y003"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(11, LocalRunX.GetInstance().DicWeightM["C0.Y004"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(12, LocalRunX.GetInstance().DicWeightM["C1.Y005"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(13, LocalRunX.GetInstance().DicWeightM["C1.Y007"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(14, LocalRunX.GetInstance().DicWeightM["C2.Y003"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(15, LocalRunX.GetInstance().DicWeightM["C2.Y004"]);
                            ISubGroupAbnormalRepairM.DeviceGroup.SetItem(16, LocalRunX.GetInstance().DicWeightM["C2.Y005"]);
                            // GetItems hands the group's items to the write, unlike the
                            // calibration write, which filters its items by the caller's keys.
                            ISubGroupAbnormalRepairM.AsyncWrite(ISubGroupAbnormalRepairM.DeviceGroup.GetItems(), ISubGroupAbnormalRepairM.DeviceGroup.TransactionID);

                            #endregion
                            break;
                        case "D":
                            #region D

                            // D items 1 to 14 take their values from DicWeightD by point name, and
                            // the handle numbers must follow the item order of the
                            // "AbnormalRepair_D" group, as they do for M.
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(1, LocalRunX.GetInstance().DicWeightD["C2.B001"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(2, LocalRunX.GetInstance().DicWeightD["C2.B002"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(3, LocalRunX.GetInstance().DicWeightD["C2.B003"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(4, LocalRunX.GetInstance().DicWeightD["C2.B004"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(5, LocalRunX.GetInstance().DicWeightD["C2.B005"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(6, LocalRunX.GetInstance().DicWeightD["C2.B006"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(7, LocalRunX.GetInstance().DicWeightD["C2.B007"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(8, LocalRunX.GetInstance().DicWeightD["C2.B008"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(9, LocalRunX.GetInstance().DicWeightD["C2.B009"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(10, LocalRunX.GetInstance().DicWeightD["C4.B001"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(11, LocalRunX.GetInstance().DicWeightD["C4.B002"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(12, LocalRunX.GetInstance().DicWeightD["C4.B004"]);
                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(13, LocalRunX.GetInstance().DicWeightD["C4.B005"]);

                            ISubGroupAbnormalRepairD.DeviceGroup.SetItem(14, LocalRunX.GetInstance().DicWeightD["C4.B006"]);

                            ISubGroupAbnormalRepairD.AsyncWrite(ISubGroupAbnormalRepairD.DeviceGroup.GetItems(), ISubGroupAbnormalRepairD.DeviceGroup.TransactionID);
                            #endregion
                            break;
                        case "R":
                            #region R
                            // R items 1 to 18 take their values from DicWeightR. The same
                            // dictionary also supplies the "R300" value that RepairSignal writes.
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(1, LocalRunX.GetInstance().DicWeightR["D04C07A.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(2, LocalRunX.GetInstance().DicWeightR["D05C07B.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(3, LocalRunX.GetInstance().DicWeightR["D06C07C.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(4, LocalRunX.GetInstance().DicWeightR["D03C07DF4.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(5, LocalRunX.GetInstance().DicWeightR["D01C07DF23.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(6, LocalRunX.GetInstance().DicWeightR["D04C05A.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(7, LocalRunX.GetInstance().DicWeightR["D05C05B.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(8, LocalRunX.GetInstance().DicWeightR["D06C05C.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(9, LocalRunX.GetInstance().DicWeightR["D03C05DF4.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(10, LocalRunX.GetInstance().DicWeightR["D01C05DF23.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(11, LocalRunX.GetInstance().DicWeightR["D04C03A.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(12, LocalRunX.GetInstance().DicWeightR["D05C03B.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(13, LocalRunX.GetInstance().DicWeightR["D06C03C.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(14, LocalRunX.GetInstance().DicWeightR["D03C03DF4.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(15, LocalRunX.GetInstance().DicWeightR["D01C03DF23.KY001"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(16, LocalRunX.GetInstance().DicWeightR["F.KY004"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(17, LocalRunX.GetInstance().DicWeightR["F.KY005"]);
                            ISubGroupAbnormalRepairR.DeviceGroup.SetItem(18, LocalRunX.GetInstance().DicWeightR["F.KY006"]);
                            ISubGroupAbnormalRepairR.AsyncWrite(ISubGroupAbnormalRepairR.DeviceGroup.GetItems(), ISubGroupAbnormalRepairR.DeviceGroup.TransactionID);
                            #endregion
                            break;

                        default:
                            #region T
                            // The T group is written through a single item, set from the
                            // "TimerValue" entry of DicWeightT.
                            ISubGroupAbnormalRepairT.DeviceGroup.SetItem(1, LocalRunX.GetInstance().DicWeightT["TimerValue"]);
                            ISubGroupAbnormalRepairT.AsyncWrite(ISubGroupAbnormalRepairT.DeviceGroup.GetItems(), ISubGroupAbnormalRepairT.DeviceGroup.TransactionID);
                            #endregion
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                }
                });
                t.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        void ISubGroupAbnormalRepairM_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    // Writes chain M, D, R, T in the same order as the reads; RepairStateProcessChange(false, n) reports
                    // step n of the restore.
                    WriteAbnormalRepair("D");
                    RepairStateProcessChange(false, 1);
                }
                else
                {
                    // A failed or null result writes M again from the start, with no retry limit.
                    // The loop ends only once a write succeeds or Repaircancel is set.
                    WriteAbnormalRepair("M");
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        void ISubGroupAbnormalRepairM_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    foreach (Item item in ItemValues)
                    {
                        // M points are bits. Each is stored as "1" or "0" in section M, keyed by
                        // its ClientHandle, in AbnormalRepair.ini under the application's base
                        // directory.
                        INIHelper.Write("M", item.ClientHandle.ToString(), item.BooleanValue ? "1" : "0", AppDomain.CurrentDomain.BaseDirectory + "AbnormalRepair.ini");


                    }
                    // Reads chain M, D, R, T: each group is read only after the previous one
                    // succeeded, and RepairStateProcessChange(true, n) reports step n (1 to 4) of the save.
                    ReadAbnormalRepair("D");
                    RepairStateProcessChange(true, 1);
                }
                else
                {
                    // A failed read repeats the M read. The chain does not move on and no progress
                    // is reported until the read succeeds.
                    ReadAbnormalRepair("M");
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// Restore step 2: D has been written, so R is written next and progress 2 is reported. A
        /// failure writes D again.
        /// </summary>
        void ISubGroupAbnormalRepairD_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    WriteAbnormalRepair("R");
                    RepairStateProcessChange(false, 2);
                }
                else
                {
                    WriteAbnormalRepair("D");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }
        
        void ISubGroupAbnormalRepairD_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    foreach (Item item in ItemValues)
                    {
                        // D values are stored as the raw DecimalValue text, not divided by
                        // DecimalDigit as the calibration read does, in section D keyed by
                        // ClientHandle.
                        INIHelper.Write("D", item.ClientHandle.ToString(), item.DecimalValue.ToString(), AppDomain.CurrentDomain.BaseDirectory + "AbnormalRepair.ini");


                    }
                    ReadAbnormalRepair("R");
                    RepairStateProcessChange(true, 2);
                }
                else
                {
                    // A failed D read repeats only the D group. The M values already saved to the
                    // INI file stay as they are.
                    ReadAbnormalRepair("D");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// Restore step 3: R has been written, so T is written next and progress 3 is reported. A
        /// failure writes R again.
        /// </summary>
        void ISubGroupAbnormalRepairR_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    WriteAbnormalRepair("T");
                    RepairStateProcessChange(false, 3);
                }
                else
                {
                    WriteAbnormalRepair("R");
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        void ISubGroupAbnormalRepairR_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {

                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    foreach (Item item in ItemValues)
                    {
                        // R values are saved the same way as D, as raw DecimalValue text in
                        // section R keyed by ClientHandle.
                        INIHelper.Write("R", item.ClientHandle.ToString(), item.DecimalValue.ToString(), AppDomain.CurrentDomain.BaseDirectory + "AbnormalRepair.ini");


                    }
                    ReadAbnormalRepair("T");
                    RepairStateProcessChange(true, 3);
                }
                else
                {
                    // A failed R read repeats the R read, and progress stays at step 2 until it
                    // succeeds.
                    ReadAbnormalRepair("R");
                }



            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }


        /// <summary>
        /// The T completion reports step 4 when every item succeeded and writes T again otherwise,
        /// as the other groups do.
        /// </summary>
        void ISubGroupAbnormalRepairT_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            // This handler has no try/catch, so an exception from RepairStateProcessChange, including a null RepairStateProcessChange, reaches
            // the caller of the event.
            if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                RepairStateProcessChange(false, 4);
            else
                WriteAbnormalRepair("T");
        }



        void ISubGroupAbnormalRepairT_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {


                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    foreach (Item item in ItemValues)
                    {
                        // Every T item that comes back is saved, although the restore sets only
                        // item 1 of the T group.
                        INIHelper.Write("T", item.ClientHandle.ToString(), item.DecimalValue.ToString(), AppDomain.CurrentDomain.BaseDirectory + "AbnormalRepair.ini");


                    }
                    // T is the last group read, so a successful read here ends the save chain with
                    // RepairStateProcessChange(true, 4) and starts no further read.
                    RepairStateProcessChange(true, 4);
                }
                else
                {
                    // A failed T read repeats the T read, and the save chain finishes only when T
                    // succeeds.
                    ReadAbnormalRepair("T");
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }
        #endregion


        /// <summary>
        /// Creates the "Repair" group used by RepairSignal. Only its write-complete event is
        /// subscribed, since this code never reads the group.
        /// </summary>
        void InitLoadRepair()
        {
            try
            {
                using (BackgroundWorker InitLoadWork = new BackgroundWorker())
                {


                    InitLoadWork.DoWork += (send, args) =>
                    {
                        try
                        {
                            #region 恢复秤 

                            ISubGroupRepair = ISubServer.CreateGroup(IDeviceChannel, "Repair");
                            ISubGroupRepair.AsyncWriteComplete += ISubGroupRepair_AsyncWriteComplete;

                            #endregion
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                        }
                    };
                    InitLoadWork.RunWorkerCompleted += (send, args) =>
                    {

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
        /// 恢复信号写入完成：清除忙标志，全部点位成功时触发RepairStateChange(true)
        /// </summary>
        void ISubGroupRepair_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                isRepairSignal = true;
                // A failed or null result raises nothing and is not retried, unlike the
                // abnormal-point writes, so the caller sees only that RepairStateChange(true)
                // never arrived.
                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    if (RepairStateChange != null)
                        RepairStateChange(true);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }
        }

        /// <summary>
        /// 磅秤恢复信号
        /// </summary>
        /// <param name="value"></param>
        public void RepairSignal(bool value)
        {
            try
            {
                // isRepairSignal true means no repair write is pending. A signal sent while a
                // write is pending is logged and discarded rather than queued.
                if (!isRepairSignal)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入恢复信号值过程中........");
                    Log.GetIns().WriteReadmeLog(arrLog, global::Common.Log.LogType.ReadMe, IDeviceChannel.Name + IDeviceChannel.LineNo);


                    return;
                }

                Task t = new Task(() =>
                   {
                       try
                       {
                           // The flag is cleared inside the task.
                           // ISubGroupRepair_AsyncWriteComplete or the catch below sets it back to
                           // true.
                           isRepairSignal = false;


                           // true writes the saved R300, false takes the signal off.
                           ISubGroupRepair.DeviceGroup.SetItem(1, value ? LocalRunX.GetInstance().DicWeightR["R300"] : 0);
                           // Only item 1 is set above, and GetItems passes the group's items to
                           // the write as a whole.
                           ISubGroupRepair.AsyncWrite(ISubGroupRepair.DeviceGroup.GetItems(), ISubGroupRepair.DeviceGroup.TransactionID);
                       }
                       catch (Exception ex)
                       {
                           isRepairSignal = true;
                           Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
                       }

                   });
                t.Start();
            }
            catch (Exception ex)
            {
                // On failure the busy flag is set back so that later signals are not blocked.
                isRepairSignal = true;
                Log.GetIns().WriteErrorLog(ex, global::Common.Log.LogType.CustomScale);
            }


        }
    }
}
