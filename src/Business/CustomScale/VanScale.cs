using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DriverServiceEx;
using DriverServiceEx.Device;
using DriverServiceEx.Handshake;
using DeviceServiceEx;
using CustomScale.Business.CustomModel;
using CustomScale.Business.Common.SystemManage.SystemClass;
using CustomScale.Business.Common;
using CustomScale.Business.Bll;

namespace CustomScale.Business.CustomScale
{
    /// <summary>
    /// 定量秤设备主体
    /// </summary>
    public partial class VanScale
    {
        /// <summary>
        /// 数采采集的日志信息
        /// </summary>
        private ArrayList arrLog;
        
        /// <summary>
        /// 数采接口
        /// </summary>
        private ISubServer ISubServer;
        /// <summary>
        /// No access modifier is given, so this field is private like the others. Its element type
        /// is Group&lt;Item&gt;, the same type as GroupState.
        /// </summary>
        Channel<Group<Item>> IDeviceChannel;
        /// <summary>
        /// 上位机和PLC超始状态字Group
        /// </summary>
        private Group<Item> GroupState;
        /// <summary>
        /// 上位机和PLC超始状态字子组
        /// </summary>
        private ISubGroup ISubGroupState;

        /// <summary>
        /// 上位机和PLC系统复位形式握手
        /// </summary>
        private IPCRequestHandshake IPCRequestHandshakeSystemReset;
        /// <summary>
        /// 上位机和PLC系统复位请求倒计时
        /// </summary>
        private Dountdown DountdownPCControlReset;
        /// <summary>
        /// 上位机和PLC系统复位请求子组
        /// </summary>
        private ISubGroup ISubGroupPCControlReset;
        /// <summary>
        /// 上位机和PLC系统复位恢复请求子组
        /// </summary>
        private ISubGroup ISubGroupPause;
        /// <summary>
        /// 上位机和PLC系统维修子组
        /// </summary>
        private ISubGroup ISubGroupRepair;
        /// <summary>
        /// 上位机和PLC异常形式握手
        /// </summary>
        private Dountdown DountdownAbnormal;
        /// <summary>
        /// 上位机和PLC异常形式握手
        /// </summary>
        public IPLCRepuestHandshake IPLCRepuestHandshakeAbnormal;
        /// <summary>
        /// 上位机和PLC自动手动状态字子组
        /// </summary>
        private ISubGroup ISubGroupAuto_Manual;

        /// <summary>
        /// 上位机和PLC配方形式握手
        /// </summary>
        public IPLCRepuestHandshake IPLCRepuestHandshakeFormula;
        /// <summary>
        /// 上位机和PLC配方形式握手倒计时
        /// </summary>
        private Dountdown DountdownFormula;
        /// <summary>
        /// 上位机和PLC配方形式握手子组
        /// </summary>
        private ISubGroup ISubGroupFormula;
        /// <summary>
        /// 上位机和PLC空桶校验形式握手
        /// </summary>
        private IPLCRepuestHandshake IPLCRepuestHandshakeEmptyBucketCheckScale;
        /// <summary>
        /// 上位机和PLC空桶校验形式握手倒计时
        /// </summary>
        private Dountdown DountdownEmptyBucketCheckScale;

        /// <summary>
        /// 上位机和PLC桶秤数据上传形式握手
        /// </summary>
        public IPLCRepuestHandshake IPLCRepuestHandshakeDataUpload;
        /// <summary>
        /// 上位机和PLC桶秤数据上传形式握手倒计时
        /// </summary>
        private Dountdown DountdownBucketWeighing;
        /// <summary>
        /// 上位机和PLC桶秤数据上传形式握手子组
        /// </summary>
        private ISubGroup ISubGroupBucketWeighing;
        /// <summary>
        /// 上位机和PLC实时秤重值数据上传形式握手子组
        /// </summary>
        private ISubGroup ISubGroupScaleRealValue;
        /// <summary>
        /// 上位机和PLC允许测量标志倒计时
        /// </summary>
        private Dountdown DountdownNextMeasuringFlag;
        /// <summary>
        /// 上位机和PLC允许测量标志子组
        /// </summary>
        private ISubGroup ISubGroupNextMeasuringFlag;
        /// <summary>
        /// 上位机和PLC管路秤数据上传形式握手子组
        /// </summary>
        private ISubGroup[] ISubGroupConduitWeighing;

        /// <summary>
        /// 上位机和PLC系统运行请求形式握手
        /// </summary>
        private IPCRequestHandshake IPCRequestHandshakeSystemRun;
        /// <summary>
        /// 上位机和PLC控制点子组
        /// </summary>
        private ISubGroup ISubGroupControlPoint;

        /// <summary>
        /// 上位机和PLC允许测量标志子组
        /// </summary>
        private ISubGroup ISubGroupMeasuringFlag;
        /// <summary>
        /// 上位机和PLC开振信号子组
        /// </summary>
        private ISubGroup ISubGroupVibrationOpen;
        /// <summary>
        /// 上位机和PLC闭振信号子组
        /// </summary>
        private ISubGroup ISubGroupVibrationClose;
        /// <summary>
        /// 上位机和PLC测量超时时间提示子组
        /// </summary>
        private ISubGroup ISubGroupMeasuringTimeout;
        /// <summary>
        /// 上位机和PLCDN值、滴落超过时间提示子组
        /// </summary>
        private ISubGroup ISubGroupOtherSystemParameter;
        /// <summary>
        /// 上位机和PLC机型子组
        /// </summary>
        private ISubGroup ISubGroupMachineType;
        /// <summary>
        /// 上位机和PLC打孔方式子组
        /// </summary>
        private ISubGroup ISubGroupBlankingWay;
        /// <summary>
        /// 上位机和PLC空机重量子组
        /// </summary>
        private ISubGroup ISubGroupEmptyMachine;
        /// <summary>
        /// 上位机和PLC报警消除子组
        /// </summary>
        private ISubGroup ISubGroupAlarm;

        /// <summary>
        /// 扫描枪置位PLC触发信号倒计时
        /// </summary>
        private Dountdown DountdownManualMeasuringSignal;
        /// <summary>
        /// 扫描枪置位PLC触发信号子组
        /// </summary>
        private ISubGroup ISubGroupManualMeasuringSignal;
        /// <summary>
        /// 条码枪扫码计数位子组
        /// </summary>
        private ISubGroup ISubGroupBarcodeCodeScanning;
        /// <summary>
        /// 上位机和PLC报警状态子组
        /// </summary>
        private ISubGroup ISubGroupPCAlarm;
        /// <summary>
        /// 维修模式主菜单命令和状态
        /// </summary>
        private ISubGroup ISubGroupAbnormalRepairM;
        /// <summary>
        /// 维修模式诊断菜单命令和状态
        /// </summary>
        private ISubGroup ISubGroupAbnormalRepairD;
        /// <summary>
        /// 维修模式运行菜单命令和状态
        /// </summary>
        private ISubGroup ISubGroupAbnormalRepairR;
        /// <summary>
        /// 维修模式测试菜单命令和状态
        /// </summary>
        private ISubGroup ISubGroupAbnormalRepairT;

        /// <summary>
        /// 上位机和PLC自动校秤形式握手
        /// </summary>
        public IPLCRepuestHandshake IPLCRepuestHandshakeAutoCheck;
        /// <summary>
        /// 自动校验倒计时
        /// </summary>
        private Dountdown DountdownAutoCheck;
        /// <summary>
        /// 自动校验接收子组
        /// </summary>
        private ISubGroup CalibrationScaleReceiveGroup;
        /// <summary>
        /// 标定倒计时
        /// </summary>
        private DeviceServiceEx.Dountdown DountdownCalibrationScale;

        /// <summary>
        /// 标定编号倒计时
        /// </summary>
        private DeviceServiceEx.Dountdown DountdownCalibrationScaleNo;

        /// <summary>
        /// 配方数据读取完成事件
        /// </summary>
        public event DeviceActionEventArgs FormulaReceiveONComplete;

        /// <summary>
        /// 配方数据请求标志为ON事件
        /// </summary>
        public event DeviceActionEventArgs FormulaAutoWriteComplete;
        /// <summary>
        /// 配方数据请求标志为手动写入事件
        /// </summary>
        public event DeviceActionEventArgs FormulaManualWriteComplete;

        /// <summary>
        /// 配方数据接收完成标志为OFF事件
        /// </summary>
        public event DeviceActionEventArgs FormulaReceiveOFFComplete;

        /// <summary>
        /// 配方数据请求事件
        /// </summary>
        public event DeviceActionEventArgs FormulaRequestComplete;

        /// <summary>
        /// 配方下载PLC未响应（false）事件
        /// </summary>
        public event ConnectionEventArgs FormulaPDConnectionComplete;

        /// <summary>
        /// 显示配方保存状态
        /// </summary>
        public event ShowBtnSaveState showBtnSaveState;

        /// <summary>
        /// 桶秤重量数据读取完成事件
        /// </summary>
        public event DeviceActionEventArgs DataUpLoadReceiveONComplete;

        /// <summary>
        /// 桶秤数据上传数据读取事件
        /// </summary>
        public event DataUpLoadEventArgs DataUpLoadBucketComplete;

        /// <summary>
        /// 桶秤重量上传数据写入请求失效事件
        /// </summary>
        public event DeviceActionEventArgs DataUpLoadReceiveOFFComplete;

        /// <summary>
        /// 桶秤重量上传数据写入请求事件
        /// </summary>
        public event DeviceActionEventArgs DataUpLoadRequestComplete;

        /// <summary>
        /// 定量秤运行数据读取上传事件
        /// </summary>
        public event DataUpLoadEventArgs DataUpLoadMeasureBucketComplete;

        /// <summary>
        /// 定量秤启动事件
        /// </summary>
        public event DeviceActionEventArgs SystemRunComplete;

        /// <summary>
        /// 定量秤复位事件
        /// </summary>
        public event DeviceActionEventArgs SystemRestartComplete;

        /// <summary>
        /// 定量秤恢复事件
        /// </summary>
        public event DeviceActionEventArgs SystemResetComplete;

        /// <summary>
        /// 定量秤允许测量标志ON
        /// </summary>
        public event DeviceActionEventArgs NextMeasurementFlagComplete;

        /// <summary>
        /// 实时重量值
        /// </summary>
        public event RealTimeValueEventArgs RealTimeValue;

        /// <summary>
        /// 上传重量值
        /// </summary>
        public event DataUpLoadEventArgs ScaleRealTimeValue;

        /// <summary>
        /// PLC报警状态
        /// </summary>
        public event RepairStateChangeEventArgs RepairStateChange;
        #region 基类函数重写
        /// <summary>
        /// 系统参数BLL
        /// </summary>
        protected SystemSetting systemSetting = BLLFactory<SystemSetting>.Instance;
        #endregion
        #region 【配方功能相关代码】
        /// <summary>
        /// Starts false for each new VanScale. It is an instance field, so each scale object keeps
        /// its own value.
        /// </summary>
        private bool isFormulaWrite = false;
        /// <summary>
        /// Never assigned here, so it stays null until a list is stored. Code that reads it before
        /// then must check for null first.
        /// </summary>
        private List<FormulaDetailModel> listBucketFormulas;
        /// <summary>
        /// 配方点位Group
        /// </summary>
        private Group<Item> GroupFormula;
        /// <summary>
        /// PLC配方请求已为OFF（可继续下载）
        /// </summary>
        private bool isFormulaReceive = false;
        /// <summary>
        /// PLC已响应，继续写入配方
        /// </summary>
        private bool isContinueFormulaAsyncWrite = false;
        /// <summary>
        /// 配方开始写入时间
        /// </summary>
        private System.DateTime StartWriteTime;


        #endregion
        /// <summary>
        /// //桶秤数据上传
        /// </summary>
        private bool isBucketWeighingRead = false;

        /// <summary>
        /// Each flag from here on starts false and belongs to one VanScale instance. Several share
        /// a name with a subgroup or countdown above, such as isPause and ISubGroupPause, or
        /// isCalibrationScaleNo and DountdownCalibrationScaleNo. The shared name is not a link; any
        /// pairing exists only where code reads or sets both.
        /// </summary>
        private bool isPCControlReset = false;
        private bool isPause = false;
        private bool isAuto_Manual = false;
        private bool isPCAlarm = false;
        private bool isNextMeasuringFlag = false;
        private bool isManualMeasuringSignal = false;
        private bool isBarcodeCodeScanning = false;
        private bool isManualCalibration = false;
        private bool isCalibrationScaleNo = false;
        private bool Repaircancel = false;
        /// <summary>
        /// 是否启动了维修功能的PLC信号
        /// </summary>
        private bool isRepairSignal = false;
    }
}
