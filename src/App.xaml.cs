using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using EPM2AlertList.Models;

using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using Extensions;
using EPM2AlertList.ViewModel;
using EasyPrinterManagerV2.Model.DeviceMgr;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace EPM2AlertList
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string SendEmailCommand = "/SENDMAIL";

        private static Semaphore singleInstanceWatcher;
        private static bool createdNew;

        static App()
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Semaphore to check app is already run
            // Use the Assembly name as ID so it allows multiple singletons if needed
            singleInstanceWatcher = new Semaphore(0, 1, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, out createdNew);

            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            InitiateSSLTrust(); 
            string argument = string.Empty;
            // Check Command line Argument from the wake up          
            if (e.Args.Length > 0 && !String.IsNullOrEmpty(e.Args[0]))
            {
                argument = e.Args[0].ToUpper();

            }

            // Alert Core to manage alert list
            if (createdNew)
            {
                // listening Dispatcher unhandled Exception
                this.Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);

                if (false == String.IsNullOrEmpty(argument))                    // If command line argument exists, do something on the 
                {
                    if (argument.Contains(SendEmailCommand))          // when Email command comes, check alert list and send Email.
                    {
                        // Send EMail Alert to sepicified mail address in the Alert Setting.
                        AlertList alertListModel = AlertList.GetInstance();
                        alertListModel.UpdateData();

                        while (false == alertListModel.IsUpdateDataCompleted)         
                            Thread.Sleep(500);

                        alertListModel.SendEmailAlert();
                        Shutdown();            
                    }
                }
                
                base.OnStartup(e);            // Run Easy Printer Manager
            }
            else                // bring app a foreground
            {
                // Handling pop up from another command   
                if (false == String.IsNullOrEmpty(argument))                    // If command line argument exists, do something on the 
                {
                    if (argument.Contains(SendEmailCommand))          // when Email command comes, check alert list and send Email.
                    {

                        // Send EMail Alert to sepicified mail address in the Alert Setting.
                        AlertList alertListModel = AlertList.GetInstance();
                        alertListModel.UpdateData();

                        while (false == alertListModel.IsUpdateDataCompleted)
                            Thread.Sleep(500);

                        alertListModel.SendEmailAlert();
                    }
                }
                else
                {
                    // If not exist command line, Send Pop up comman to the main process from another process 	
                    StartIPCClient();               // Start IPC Client See if you need to pop up
                }

                Process Current = Process.GetCurrentProcess();
                var processes = Process.GetProcessesByName(Current.ProcessName);

                foreach (Process app in processes)
                {
                    if (app.Id != Current.Id)
                    {
                        // Restore the window!!
                        NativeMethods.SetForegroundWindow(app.MainWindowHandle);
                        NativeMethods.ShowWindow(app.MainWindowHandle, WindowShowStyle.Restore);
                        break;
                    }
                }
                System.Environment.Exit(-2);
            }
        }

        public static void InitiateSSLTrust()
        {
            try
            {
                //Change SSL checks so that only certificates without errors pass
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(
                    delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; }
                );
            }
            catch (Exception)
            {
            }
        }

        #region Remote Call UI
        public void StartIPCClient()
        {

            try
            {
                IpcClientChannel channel = new IpcClientChannel();
                ChannelServices.RegisterChannel(channel, false);
                RemotingConfiguration.RegisterWellKnownClientType(typeof(AlertListParam), "ipc://EPMAlertList/alertListParam");

                AlertListParam alertParam = new AlertListParam();
                alertParam.SetTargetDevice();

            }
            catch (Exception)
            {
            }  
        }

        #endregion

        protected void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message + e.Exception.StackTrace);
            e.Handled = true;
        }

        internal enum WindowShowStyle : uint
        {
            /// <summary>Hides the window and activates another window</summary>
            /// <remarks>See SW_HIDE</remarks>
            Hide = 0,
            /// <summary>Activates and displays a window. If the window is minimized 
            /// or maximized, the system restores it to its original size and 
            /// position. An application should specify this flag when displaying 
            /// the window for the first time.</summary>
            /// <remarks>See SW_SHOWNORMAL</remarks> 
            ShowNormal = 1,
            /// <summary>Activates the window and displays it as a minimized window.</summary>
            /// <remarks>See SW_SHOWMINIMIZED</remarks> 
            ShowMinimized = 2,
            /// <summary>Activates the window and displays it as a maximized window.</summary>
            /// <remarks>See SW_SHOWMAXIMIZED</remarks> 
            ShowMaximized = 3,
            /// <summary>Maximizes the specified window.</summary>
            /// <remarks>See SW_MAXIMIZE</remarks> 
            Maximize = 3,
            /// <summary>Displays a window in its most recent size and position. 
            /// This value is similar to "ShowNormal", except the window is not 
            /// actived.</summary>
            /// <remarks>See SW_SHOWNOACTIVATE</remarks> 
            ShowNormalNoActivate = 4,
            /// <summary>Activates the window and displays it in its current size 
            /// and position.</summary>
            /// <remarks>See SW_SHOW</remarks> 
            Show = 5,
            /// <summary>Minimizes the specified window and activates the next 
            /// top-level window in the Z order.</summary>
            /// <remarks>See SW_MINIMIZE</remarks> 
            Minimize = 6,
            /// <summary>Displays the window as a minimized window. This value is 
            /// similar to "ShowMinimized", except the window is not activated.</summary>
            /// <remarks>See SW_SHOWMINNOACTIVE</remarks> 
            ShowMinNoActivate = 7,
            /// <summary>Displays the window in its current size and position. This 
            /// value is similar to "Show", except the window is not activated.</summary>
            /// <remarks>See SW_SHOWNA</remarks> 
            ShowNoActivate = 8,
            /// <summary>Activates and displays the window. If the window is 
            /// minimized or maximized, the system restores it to its original size 
            /// and position. An application should specify this flag when restoring 
            /// a minimized window.</summary>
            /// <remarks>See SW_RESTORE</remarks> 
            Restore = 9,
            /// <summary>Sets the show state based on the SW_* value specified in the 
            /// STARTUPINFO structure passed to the CreateProcess function by the 
            /// program that started the application.</summary>
            /// <remarks>See SW_SHOWDEFAULT</remarks> 
            ShowDefault = 10,
            /// <summary>Windows 2000/XP: Minimizes a window, even if the thread 
            /// that owns the window is hung. This flag should only be used when 
            /// minimizing windows from a different thread.</summary>
            /// <remarks>See SW_FORCEMINIMIZE</remarks>
            ForceMinimized = 11
        }

        /// <summary>
        /// Native Methods
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            internal static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);
        }
    }
}
