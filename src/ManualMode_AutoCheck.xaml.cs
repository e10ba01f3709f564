/*
 * Runs an automatic weight check over the hoppers the operator ticks, one hopper at a time. The
 * start handler builds a per-hopper model list in the static listAutoCalibrateScaleModel (shared
 * by every instance of this window) and calls NextAutoCalibrateJudge. That method marks the first
 * waiting hopper as in progress and raises WriteCalibration with its number and set weight. The
 * subscriber then reports the measured weight through RecordCalibrationData, which grades it
 * against the set weight ± tolerance, marks the hopper done and starts NextAutoCalibrateJudge
 * again on a Task. Once every ticked hopper is done, the controls are enabled again and
 * SaveAutoCheckDataToDB receives the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using AutoScale.Model;
using CustomScale.Business.Common.SystemManage.SystemClass;
using System.Collections.ObjectModel;
using CustomScale.Business.PropertyUI;
using Common;

namespace CustomScale
{
    /// <summary>
    /// ManualMode_AutoCheck.xaml 的交互逻辑
    /// </summary>
    public partial class ManualMode_AutoCheck : Window
    {
        /// <summary>
        /// Raised once per hopper with a key/value map; it runs on the UI thread for the first
        /// hopper and on a thread-pool task for later ones, because later calls come from the Task
        /// started in RecordCalibrationData.
        /// </summary>
        public event WriteCalibrationEventArgs WriteCalibration;

        /// <summary>
        /// Raised once at the end of a run with a copy of every model, unticked hoppers included.
        /// </summary>
        public event Action<List<AutoCalibrateScaleModel>> SaveAutoCheckDataToDB;

        /// <summary>
        /// 参数容器
        /// </summary>
        private SystemSetting systemSetting;
        /// <summary>
        /// 料斗数量
        /// </summary>
        private int ScaleNum = 0;
        //秤台总数  系统参数World


        private DateTime ScaleCheckStartTime = DateTime.Now;   //自动核定料位开始时间
        /// <summary>
        /// Reset when a run starts, then overwritten on each result, so it holds the time of the
        /// latest result.
        /// </summary>
        private DateTime ScaleCheckEndTime = DateTime.Now;   //自动核定料位结束时间



        /// <summary>
        /// 料斗设定值重量
        /// </summary>
        private decimal dBucketSetWeight = 0;

        /// <summary>
        /// 料斗偏差重量
        /// </summary>
        private decimal dBucketTolerance = 0;
        /// <summary>
        /// 料斗自动核定取到的实际值
        /// </summary>
        private decimal dBucketRealWeight = 0;


        /// <summary>  建立绑定属性与可用属性之间的关系
        /// 料斗核定值集合
        /// </summary>
        public static readonly DependencyProperty ListScaleRealWeightNotifyProperty = DependencyProperty.Register("ListScaleRealWeightNotify",
            typeof(ObservableCollection<ScaleRealWeightNotify>),
            typeof(ManualMode_AutoCheck),
           new PropertyMetadata(new ObservableCollection<ScaleRealWeightNotify>()));
        /// <summary>
        /// 料斗核定值集合
        /// </summary>
        public ObservableCollection<ScaleRealWeightNotify> ListScaleRealWeightNotify
        {
            get
            {
                return (ObservableCollection<ScaleRealWeightNotify>)GetValue(ListScaleRealWeightNotifyProperty);
            }
            set { SetValue(ListScaleRealWeightNotifyProperty, value); }
        }

        /// <summary>
        /// 存储料斗是否需要自动核定
        /// </summary>
        public static ObservableCollection<AutoCalibrateScaleModel> listAutoCalibrateScaleModel = new ObservableCollection<AutoCalibrateScaleModel>();

        /// <summary>
        /// Cleared by the start handler so that only the first write of each run carries key 1.
        /// </summary>
        private bool CalibrationStart = false;


        public ManualMode_AutoCheck()
        {
            InitializeComponent();
            // Leaves systemSetting null and ScaleNum at zero, and hides no columns.
            ListScaleRealWeightNotify = new ObservableCollection<ScaleRealWeightNotify>();
        }
        public ManualMode_AutoCheck(SystemSetting systemSetting)
        {
            InitializeComponent();
            this.systemSetting = systemSetting;

            // Each window gets its own collection, not the one shared default of the property.
            ListScaleRealWeightNotify = new ObservableCollection<ScaleRealWeightNotify>();
            // Number of hopper checkboxes offered; it is one less when LastScaleNoCheck is set,
            // for example 12 becomes 11.
            ScaleNum = systemSetting.ScaleNum;

            if (this.systemSetting.LastScaleNoCheck == true)
            {
                ScaleNum = systemSetting.ScaleNum - 1;
            }


            // Hides the columns of hoppers past the hopper count (column i holds hopper i + 1);
            // Count - 1 leaves the last, empty column untouched. With ScaleNum 8, columns 8 to 11
            // get zero width.
            for (int i = 0; i < ScaleNos.ColumnDefinitions.Count - 1; i++)
            {
                if (i >= ScaleNum)
                {
                    ScaleNos.ColumnDefinitions[i].Width = new GridLength(0, GridUnitType.Star);
                }
            }
        }

        /// <summary>
        /// 核定料位重量开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnScaleCheckStart_Click(object sender, RoutedEventArgs e)
        {
            try{
                //核定所设定料斗的重量
                if (!decimal.TryParse(tbBucketWeight.Text, out dBucketSetWeight))
                {
                    // A0027 is a format string that receives the weight label text;
                    // dBucketSetWeight is left at zero by the failed parse.
                    string Msg = System.Windows.Application.Current.FindResource("A0027").ToString();
                    MessageBox.Show(string.Format(Msg,lblBucketWG.Content.ToString()));
                    tbBucketWeight.Focus();
                    tbBucketWeight.SelectAll();
                    return;
                }

                //料斗偏差重量（在料斗设定重量的范围之内都是有效的）
                dBucketTolerance = systemSetting.AutoCheckScaleTolerance;
                // The list is static, so clearing it here also drops the models of any earlier
                // run.
                listAutoCalibrateScaleModel.Clear();
                // Stops when no hopper is ticked, or when loading threw; the start button stays
                // enabled in that case.
                if (!AutoCalibrateScaleModelInLoad())
                {
                    return;
                }
                btnScaleCheckStart.IsEnabled = false;
                for (int i = 0; i < ScaleNum; i++)
                {
                    // Locks the first ScaleNum children so the selection cannot change while the
                    // run is in progress.
                    ScaleNos.Children[i].IsEnabled = false;    
                }

                ListScaleRealWeightNotify.Clear();     //清空以前料斗核定的结果
                ScaleCheckStartTime = System.DateTime.Now;
                tbCheckResult.Text = "";  //清空料斗核定的结果

                // Makes the next write include key 1.
                CalibrationStart = false;
                NextAutoCalibrateJudge();                               //启动自动核定料位流程 

            }
            catch (System.Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.LE_Default);
            }
            
        }


       /// <summary>
        /// 核定料斗结果
       /// </summary>
       /// <param name="ScaleNo"></param>
       /// <param name="ScaleValue"></param>
        public void RecordCalibrationData(int ScaleNo,decimal ScaleValue)
        {
            try
            {
                dBucketRealWeight = ScaleValue;
                // Runs on the window's dispatcher thread because it touches controls and the bound
                // collection. Invoke blocks the caller until the delegate finishes.
                this.Dispatcher.Invoke(new Action(delegate
                {
                    //若核定重量不再料斗允许重量范围之内，则认为核定失败
                    bool ifCheckFail = false;
                    // The bounds are inclusive. With set 100 and tolerance 2, a reading of 98
                    // passes and 102.5 fails. A failure turns the result text red right away, and
                    // it stays that way because the OK text is only set when no row has an error.
                    if (dBucketRealWeight < dBucketSetWeight - dBucketTolerance || dBucketRealWeight > dBucketSetWeight + dBucketTolerance)
                    {
                        ifCheckFail = true;
                        tbCheckResult.Text = System.Windows.Application.Current.FindResource("ScaleCheckNG").ToString();
                        tbCheckResult.Foreground = new SolidColorBrush(Colors.Red);
                    }

                    ScaleCheckEndTime = System.DateTime.Now;
                    ScaleCheckModel scaleCheckModel = new ScaleCheckModel
                    {
                        //料斗号
                        ScaleNo = ScaleNo.ToString(),
                        //允许偏差值
                        Tolerance = dBucketTolerance.ToString(),
                        //设定值
                        StandardValue = dBucketSetWeight.ToString(),
                        //实际取到的值
                        RealValue = dBucketRealWeight.ToString(),
                        //料位自动核定开始时间
                        StartTime = ScaleCheckStartTime,
                        //料位自动核定结束时间
                        EndTime = ScaleCheckEndTime,
                    };

                    if (listAutoCalibrateScaleModel != null)
                    {
                        // ScaleNo is one-based, matching the numbers assigned in
                        // AutoCalibrateScaleModelInLoad.
                        AutoCalibrateScaleModel calibrateScaleModel = (from w in listAutoCalibrateScaleModel where w.ScaleNo == ScaleNo select w).FirstOrDefault();
                        if (calibrateScaleModel != null)
                        {
                            //当要核定的料位为正在核定的状态下
                            if (calibrateScaleModel.CalibrateState == CalibrateStateEnum.正在核定)
                            {
                                // A result row is added only for the hopper currently in progress;
                                // a result for any other listed hopper just marks it done.
                                ListScaleRealWeightNotify.Add(new ScaleRealWeightNotify { ScaleNO = ScaleNo.ToString(), RealWeight = dBucketRealWeight.ToString(), IsError = ifCheckFail });
                                calibrateScaleModel.CalibrateRealValue = dBucketRealWeight;
                                calibrateScaleModel.IsError = false;
                                // Repeats the range test against the model's own SetValue and
                                // Tolerance, which were copied from the same fields when the list
                                // was loaded.
                                if (calibrateScaleModel.CalibrateRealValue > calibrateScaleModel.SetValue + calibrateScaleModel.Tolerance || calibrateScaleModel.CalibrateRealValue < calibrateScaleModel.SetValue - calibrateScaleModel.Tolerance)
                                    calibrateScaleModel.IsError = true;
                                calibrateScaleModel.CalibrateState = CalibrateStateEnum.已完成;
                            }
                            else
                            {
                                calibrateScaleModel.CalibrateState = CalibrateStateEnum.已完成;
                            }
                        }
                    }
                    // Advances to the next hopper outside the dispatcher delegate, so
                    // NextAutoCalibrateJudge and the next WriteCalibration run on a pool thread.
                    var taskNext = new Task(() =>
                    {
                        NextAutoCalibrateJudge();   //递归调用，再次调用自动核定料位流程
                    });
                    taskNext.Start();
                }));
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.LE_Default);
                // Errors are both logged and shown to the operator here, unlike in the start
                // handler, where they are only logged.
                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// 加载自动核定集合
        /// </summary>
        private bool AutoCalibrateScaleModelInLoad()
        {
            // Becomes true only if at least one checkbox is ticked; if an exception is thrown
            // midway, the list keeps the models added so far.
            bool ifFlagNext = false;
            try
            {
                //料位自动核定开始时间
                ScaleCheckStartTime = System.DateTime.Now;

                AutoCalibrateScaleModel nextCheckScaleModel = new AutoCalibrateScaleModel();
                //赋值
                for (int i = 0; i < ScaleNum; i++)
                {
                    // Every offered hopper gets a model, ticked or not, so the list always follows
                    // column order 1..ScaleNum.
                    nextCheckScaleModel = new AutoCalibrateScaleModel();
                    //要核定的料位重量
                    nextCheckScaleModel.SetValue = dBucketSetWeight;
                    //料位核定时允许的偏差
                    nextCheckScaleModel.Tolerance = dBucketTolerance;
                    //开始开始自动核定时间
                    nextCheckScaleModel.CalibrateStartTime = ScaleCheckStartTime;

                    // Relies on the first ScaleNum children of ScaleNos being the hopper
                    // checkboxes, in column order.
                    CheckBox checkBox = (CheckBox)ScaleNos.Children[i];
                    
                    if (checkBox.IsChecked==true)//若料斗选中需要做自动核定
                    {
                        //料位编号
                        nextCheckScaleModel.ScaleNo = i + 1;
                        //核定料位状态
                        nextCheckScaleModel.CalibrateState = CalibrateStateEnum.等待核定;
                        //是否需要核查料斗一致性
                        nextCheckScaleModel.IsCalibrate = true;
                        ifFlagNext = true;
                    }
                    else  //若料斗未选中需要做自动核定
                    {
                        //料位编号
                        nextCheckScaleModel.ScaleNo = i + 1;
                        //核定料位状态
                        nextCheckScaleModel.CalibrateState = CalibrateStateEnum.未核定;
                        //是否需要核查料斗一致性
                        nextCheckScaleModel.IsCalibrate = false;   
                    }
                    listAutoCalibrateScaleModel.Add(nextCheckScaleModel);
                }


            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.LE_Default);
                
            }
            return ifFlagNext;
        }


        /// <summary>
        /// 料位核定流程
        /// </summary>
        private void NextAutoCalibrateJudge()
        {
            try
            {
                if (listAutoCalibrateScaleModel != null)
                {
                    // Starts a hopper only when none is in progress, which keeps the run to one
                    // hopper at a time. FirstOrDefault takes the lowest waiting number. With
                    // hoppers 1 and 3 ticked, the first call sends 1, the next sends 3, and the
                    // third reaches the completion branch.
                    if (listAutoCalibrateScaleModel.Where(w => w.CalibrateState == CalibrateStateEnum.正在核定).Count() == 0 && listAutoCalibrateScaleModel.Where(w => w.CalibrateState == CalibrateStateEnum.等待核定).Count()>0)
                    {
                        AutoCalibrateScaleModel calibrateScaleModel = listAutoCalibrateScaleModel.Where(w => w.CalibrateState == CalibrateStateEnum.等待核定).FirstOrDefault();
                        // The hopper is marked in progress before the write, so a result arriving
                        // during the write call finds it in this state.
                        calibrateScaleModel.CalibrateState = CalibrateStateEnum.正在核定;
                        if (this.WriteCalibration != null)
                        {
                            Dictionary<int, double> dicValue = new Dictionary<int, double>();
                            if (CalibrationStart == false)
                            {
                                dicValue.Add(1, 1);   //功能标志
                                CalibrationStart = true;
                            }
                            
                            // Both values are sent with every hopper; key 1 is added only on the
                            // first write of a run.
                            dicValue.Add(2, calibrateScaleModel.ScaleNo);   //料斗号地址
                            dicValue.Add(4, Convert.ToDouble(calibrateScaleModel.SetValue));   //设定值地址

                            this.WriteCalibration(dicValue);
                        }
                    }
                    else if (listAutoCalibrateScaleModel.Where(w => w.IsCalibrate && w.CalibrateState != CalibrateStateEnum.已完成).Count() == 0)
                    {
                        // Invoke is used because this branch is normally reached from the pool
                        // task started after a result.
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            btnScaleCheckStart.IsEnabled = true;

                            for (int i = 0; i < ScaleNum; i++)
                            {
                                ScaleNos.Children[i].IsEnabled = true;
                            }

                            // Only completed hoppers get an end time; unticked ones keep their
                            // state and end time.
                            listAutoCalibrateScaleModel.Where(w => w.CalibrateState == CalibrateStateEnum.已完成).ToList().ForEach(f => f.CalibrateEndTime = DateTime.Now);
                            // The subscriber gets a separate List, so later changes to the static
                            // collection do not alter what it saves.
                            List<AutoCalibrateScaleModel> entityList = listAutoCalibrateScaleModel.ToList();

                            if (this.SaveAutoCheckDataToDB != null)
                                this.SaveAutoCheckDataToDB(entityList);

                            // If any row has an error, the red NG text set in
                            // RecordCalibrationData is left in place.
                            if (ListScaleRealWeightNotify.Where(s => s.IsError == true).Count() == 0)
                            {
                                tbCheckResult.Text = System.Windows.Application.Current.FindResource("ScaleCheckOK").ToString();
                                tbCheckResult.Foreground = new SolidColorBrush(Colors.Blue);
                            }

                        }));
                    }
                }
                else
                {
                    btnScaleCheckStart.IsEnabled = true;  //当该集合为null时，核定按钮置为可操作
                }
                
                 

            }
            catch (Exception ex)
            {
                // A failed write ends the run: the start button and checkboxes are enabled again
                // and the operator is told, whether the call came from the start button or from
                // the task started after a result.
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.LE_Default);
                this.Dispatcher.Invoke(new Action(delegate
                {
                    btnScaleCheckStart.IsEnabled = true;
                    for (int i = 0; i < ScaleNum; i++)
                    {
                        ScaleNos.Children[i].IsEnabled = true;
                    }
                    MessageBox.Show(ex.Message);
                }));
            }
        }

        /// <summary>
        /// Keys are register positions written by the subscriber; values are sent as double, so
        /// decimal set weights are converted.
        /// </summary>
        public delegate void WriteCalibrationEventArgs(Dictionary<int, double> dicValue);

       

        
       
    }
}
