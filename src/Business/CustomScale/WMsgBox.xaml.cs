/*
 * Shows a message window with a title and text, optionally in red, then counts down on its Close
 * button and closes itself after about five seconds. Both constructors fill the window and then
 * start the countdown. The countdown runs on a background task that shares the isClose flag with
 * the button handler, so clicking Close ends the countdown early.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CustomScale.Business.CustomScale
{
    /// <summary>
    /// WMsgBox.xaml 的互動邏輯
    /// </summary>
    public partial class WMsgBox : Window
    {
        string MsgTitle = string.Empty;

        string MsgContent = string.Empty;

        /// <summary>
        /// Only the three-argument constructor sets this, so windows built with two arguments keep
        /// their default text color.
        /// </summary>
        bool isAlarm = false;
        /// <summary>
        /// Shared between the UI thread and the countdown task: FunctionClose sets it false and the
        /// Close button sets it true.
        /// </summary>
        bool isClose = true;
        
        public WMsgBox(string msgTitle ,string msgContent)
        {
            InitializeComponent();
            this.MsgTitle = msgTitle;
            this.MsgContent = msgContent;
            try
            {
                this.Title = MsgTitle;
                this.tbMsg.Text = this.MsgContent;
                if (isAlarm)
                {
                    this.tbMsg.Foreground = new SolidColorBrush(Colors.Red);
                }

                FunctionClose();
            }
            catch (Exception ex)
            { }
        }

        public WMsgBox(string msgTitle, string msgContent,bool isAlarm)
        {
            InitializeComponent();
            this.MsgTitle = msgTitle;
            this.MsgContent = msgContent;
            this.isAlarm = isAlarm;
            try
            {
                this.Title = MsgTitle;
                this.tbMsg.Text = this.MsgContent;
                if (this.isAlarm)
                {
                    this.tbMsg.Foreground = new SolidColorBrush(Colors.Red);
                }

                FunctionClose();
            }
            catch (Exception ex)
            { }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting the flag before closing makes the countdown task return at its next
                // check, which skips both the label update and its own Close call.
                isClose = true;

                this.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 在一定时间(取消时间)内关闭MessageBox
        /// </summary>
        void FunctionClose()
        {
            try
            {
                isClose = false;
                Task task = new Task(() =>
                {
                    //设定Task任务默认5秒关闭
                    for (int Time = 5; Time > 0; Time--)
                    {
                        // Checked once per pass, about once a second, so the task stops within
                        // roughly one second of a click.
                        if (isClose) return;//用户点击关闭按钮则关闭定时任务
                        this.btnClose.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // Invoke runs synchronously, so the label shows the current count:
                                // Close(5), Close(4) and so on down to Close(1).
                                this.btnClose.Content = "Close(" + Time.ToString() + ")";
                            }
                            catch (Exception ex)
                            { }
                        }));
                        // Sleeps on the background thread, so the window stays responsive during
                        // the wait.
                        Thread.Sleep(1000);

                    }
                    // Reached after five one-second passes. Close must run on the window's
                    // dispatcher thread because the window belongs to the UI thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            this.Close();
                        }
                        catch (Exception ex)
                        {
                        }
                    }));
                });
                task.Start();

            }
            catch (Exception ex)
            { }
        }
    }
}
