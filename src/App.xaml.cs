/*
 * Starts the application: copies each word-bank entry's text into application resources under its
 * code, reads SystemSetting.xml, forces the OPC settings class to initialize, then builds the
 * scale and the calibration window from the same settings, wires their events and shows the
 * window. Any startup failure is logged and shown in a message box. On exit the OPC server is
 * disconnected.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using AutoScale.Model.XML;
using CustomScale.Business.Common.SystemManage.SystemClass;
using CustomScale.Business.CustomScale;

namespace CustomScale
{
    /// <summary>
    /// App.xaml 的交互逻辑：程序启动
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 加载字库和系统参数，连接OPC服务器，创建定量秤设备和料位自动核定窗口并连接二者
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                foreach (WordCodeModel wordCodeModel in LoadDeviceXml.ListWordCodeModels)
                {
                    // If the list holds the same code more than once, the last entry assigned
                    // wins.
                    Resources[wordCodeModel.Code] = wordCodeModel.LanguageText;
                }

                SystemSetting systemSetting;
                // The path is built from the program folder, not the working directory; a missing
                // or malformed file throws and ends startup in the catch below.
                using (FileStream stream = File.OpenRead(AppDomain.CurrentDomain.BaseDirectory + "SystemSetting.xml"))
                {
                    systemSetting = (SystemSetting)new XmlSerializer(typeof(SystemSetting)).Deserialize(stream);
                }

                //OPCSystemSetting的静态构造函数连接OPC服务器
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(OPCSystemSetting).TypeHandle);
                // The static constructor has already run here, so the scale is built after the OPC
                // connection step rather than on first use of OPCSystemSetting.
                VanScale vanScale = new VanScale(systemSetting);
                ManualMode_AutoCheck manualModeAutoCheck = new ManualMode_AutoCheck(systemSetting);
                manualModeAutoCheck.WriteCalibration += vanScale.MManualCalibrationWrite;
                vanScale.EPCCalibrationScaleHandShakeOnComplete += vanScale.MGetCalibrationScaleNo;
                vanScale.EPCCalibrationScaleComplete += (ScaleNo, Weight) =>
                {
                    // The weight is recorded in the window first, and only then is the PLC request
                    // handshake turned off.
                    manualModeAutoCheck.RecordCalibrationData(ScaleNo, Convert.ToDecimal(Weight));
                    vanScale.MGetPLCRepuestHandshakeCalibrationScaleRequestOFF();
                };
                manualModeAutoCheck.Show();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.LE_Default);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 程序退出时断开OPC服务器
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            OPCSystemSetting.DisConnectServer();
        }
    }
}
