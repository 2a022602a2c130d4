using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using AlarmCenter.DataCenter;

namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// Helpers that reach outside this process: they post a message to another top-level window
    /// found by its title, start an executable, open a link, or bring an already running instance
    /// of a program to the front.
    /// </summary>
    internal static class GWCallExternalExe
    {
        #region 异步调用相关
        //调用委托函数方法来异步调用
        /// <summary>
        ///声明SendMsg2Exe委托，可以异步方法模式SendMsg2ExternalWindow
        /// 该委托的目的是：向前台窗口发送消息
        /// </summary>
        /// <param name="windowName">窗口名称</param>
        /// <param name="msg">消息ID</param>
        /// <param name="wParam">WPARAM的值</param>
        /// <param name="lParam">LPARAM的值</param>
        private delegate void SendMsg2Exe(string windowName, int? msg, int? wParam, int? lParam);
        /// <summary>
        /// This is the completion callback. It does nothing with the result, so errors raised
        /// during the asynchronous send never reach the caller.
        /// </summary>
        private static void EndInvoke(IAsyncResult ar)
        {

        }

        /// <summary>
        /// 根据窗口的名称来查找，将这个窗口带到前台显示
        /// </summary>
        /// <param name="windowName">发出警情的设备名称</param>
        /// <param name="msg">向外部进程发送的消息</param>
        /// <param name="wParam">向外部进程发送的WPARAM参数</param>
        /// <param name="lParam">向外部进程发送的LPARAM参数</param>
        public static void ShowExternalWindow(string windowName, int? msg, int? wParam, int? lParam)
        {
            try
            {
                SendMsg2Exe Sendmsg = new SendMsg2Exe(SendMsg2ExternalWindow);
                // The send runs on a thread-pool thread, so a slow or hung target window cannot
                // block the caller. Only the act of queueing is guarded here; errors raised inside
                // the call itself are not caught by this try.
                Sendmsg.BeginInvoke(windowName, msg, wParam, lParam, new AsyncCallback(EndInvoke), Sendmsg);
            }
            catch (Exception ex)
            {
                DataCenter.DataCenter.WriteLogFile(string.Format("调用外部程序窗口异常:{0}", ex.ToString()));
            }
        }
        #endregion

        /// <summary>
        /// 向某个窗口发送指定的消息
        /// </summary>
        /// <param name="windowName">窗口名称</param>
        /// <param name="msg">消息ID</param>
        /// <param name="wParam">WPARAM的值</param>
        /// <param name="lParam">LPARAM的值</param>
        public static void SendMsg2ExternalWindow(string windowName, int? msg, int? wParam, int? lParam)
        {
            // The window is found by its exact title only, because the class name is passed as
            // null. If several windows share that title, only one of them receives the message.
            int wnd = FindWindow(null, windowName);
            if (wnd == 0)
            {
                string result = string.Format("系统找不到窗口名称为'{0}'的程序，请确认该程序已经被打开。", windowName);
                DataCenter.DataCenter.WriteLogFile(result);
                return;
            }
            // This only checks that at least one value was given. The cast below assumes that msg
            // is set; 0 is sent for a wParam or lParam that was not given.
            if (msg != null || wParam != null || lParam != null)
            {
                SendMessage(wnd, (int)msg, new IntPtr(wParam ?? 0), new IntPtr(lParam ?? 0));
            }
        }

        /// <summary>
        /// 开始一个外部进程
        /// </summary>
        /// <param name="exePath">外部进程的路径</param>
        public static void StartExternalExe(string exePath)
        {
            // The path is passed straight to the shell. Any exception it raises, such as for a
            // missing file, goes to the caller.
            Process.Start(exePath);
        }

        /// <summary>
        /// 打开一个Web链接指向的内容
        /// </summary>
        /// <param name="webUri">URI</param>
        public static void OpenWebUri(string webUri)
        {
            System.Diagnostics.Process pro = new Process();
            // The link is always opened in this particular browser executable, not the system
            // default handler, and the URI is passed as its command-line argument.
            pro.StartInfo.FileName = "iexplore.exe";
            pro.StartInfo.Arguments = webUri;
            pro.Start();
        }
        #region Safely Starting New Application Instance
        /// <summary>
        /// Try starting the application
        /// 点击视频页面监控单位图片 开启 View.exe
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ImageRadioButton_Click(object sender, RoutedEventArgs e)
        {
            string thisprocessname = "View";
            Process p = RunningInstance(thisprocessname);
            if (p == null)
            {
                try
                {
                    System.Diagnostics.Process.Start(@"D:\FaradSEA5\bin\View.exe");
                }
                catch 
                {

                }
            }
            else
            {
                HandleRunningInstance(p);
            }
        }

        /// <summary>
        /// Find out the current process is running or not
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Process RunningInstance(string name)
        {
            // The current process is skipped by its Id, so that asking for this program's own name
            // returns another copy of it and not itself.
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(name);

            //Loop through the running processes in with the same name
            foreach (Process process in processes)
            {
                //Ignore the current process
                if (process.Id != current.Id)
                {
                    return process;
                }
            }
            return null;
        }
        /// <summary>
        /// MainWindowHandle is zero if the process has no visible main window. In that case both
        /// calls have nothing to act on.
        /// </summary>
        public static void HandleRunningInstance(Process instance)
        {
            // The window is restored first, because bringing a minimized window to the foreground
            // would leave it minimized.
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNORMAL);
            SetForegroundWindow(instance.MainWindowHandle);
        }
        #endregion


        #region API For WPF
        //导入Windows API函数 
        const int SW_SHOWNORMAL = 1;
        const int SW_RESTORE = 9;
        const int SW_SHOWMAXIMIZED = 3;
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        //前台窗口发送命令 SendMessage
        [DllImport("User32.dll")]
        private static extern IntPtr SendMessage(int hWnd, int msg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.dll")]
        private static extern int FindWindow(string lpClassName, string lpWindowName); 
        #endregion

    }
}
