/*
 * Hosts the alert list window, bound to the shared AlertManagerVM singleton and pinned to a bottom
 * corner of the desktop work area: right for left-to-right layouts, left for right-to-left. It is
 * kept inside the work area whenever its size changes. On load it applies the localized layout,
 * opens an IPC remoting server publishing AlertListParam, and fades in. AlertListParam's static
 * AlertListUpdater event is routed to the UI dispatcher, which asks the view model to refresh its
 * alerts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Diagnostics;
using System.Windows.Input;
using System.Threading;
using EPM2AlertList.Models;
using EPM2AlertList.ViewModel;
using EasyPrinterManagerV2.Model.Common;
using EasyPrinterManagerV2.Utils;


namespace EPM2AlertList
{
    public partial class MainWindow : Window
    {
        private readonly ViewModel.AlertManagerVM MainVM = null;

        public MainWindow()
        {
            InitializeComponent();
            this.Title = LocalizationHelper.GetResource("Alert List");
            MainVM = ViewModel.AlertManagerVM.Instance;
            this.DataContext = MainVM;

            double desktopWidth, desktopHeight;
            desktopWidth = System.Windows.SystemParameters.WorkArea.Width;
            desktopHeight = System.Windows.SystemParameters.WorkArea.Height;
            this.WindowState = System.Windows.WindowState.Normal;

            double left, top;
            // Places the window flush with the work area's bottom corner using the Width and
            // Height it has at construction; a 1920 by 1040 work area and a 600 by 528 window give
            // left 1320 and top 512, and the work area's Top offset is then added to top.
            left = desktopWidth - Width;
            top = desktopHeight - Height;

            this.Top = top + System.Windows.SystemParameters.WorkArea.Top;
            this.Left = (LocalizationHelper.GetFlowDirection() != FlowDirection.RightToLeft)? left : System.Windows.SystemParameters.WorkArea.Left;

            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.Unloaded += new RoutedEventHandler(MainWindow_Unloaded);

            this.SizeChanged += new SizeChangedEventHandler(MainWindow_SizeChanged);
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double desktopWidth, desktopHeight;
            desktopWidth = System.Windows.SystemParameters.WorkArea.Width;
            desktopHeight = System.Windows.SystemParameters.WorkArea.Height;

            // Pulls the window up when its bottom edge passes the work area; the fixed sizes set
            // in OnTitleLeftButtonDown also pass through this check because they raise
            // SizeChanged.
            if (desktopHeight < this.Top + this.Height)
                this.Top = desktopHeight - this.Height + System.Windows.SystemParameters.WorkArea.Top;

            // Only the edge the constructor pinned the window to is clamped: the left edge for
            // right-to-left, the right edge otherwise.
            if (LocalizationHelper.GetFlowDirection() == FlowDirection.RightToLeft)
            {
                if (System.Windows.SystemParameters.WorkArea.Left > this.Left)
                    this.Left = System.Windows.SystemParameters.WorkArea.Left;
            }
            else
            {
                if (desktopWidth < this.Left + this.Width)
                    this.Left = desktopWidth - this.Width;
            }
        }

        void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches both handlers, so a later load does not start the IPC server or the fade
            // again; SizeChanged stays attached.
            this.Loaded -= new RoutedEventHandler(MainWindow_Loaded);
            this.Unloaded -= new RoutedEventHandler(MainWindow_Unloaded);
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.FlowDirection = LocalizationHelper.GetFlowDirection();
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(LocalizationHelper.CultureCodeString);

            StartIPCServer();
            ShowAnimation();
        }

        public void ShowAnimation()
        {
            Storyboard story = new Storyboard();
            story.Duration = new Duration(TimeSpan.FromMilliseconds(500));

            DoubleAnimation da = new DoubleAnimation
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(500)),
                From = 0,
                To = 1
            };
            // The fade targets this window through its Name and animates Opacity from 0 to 1 over
            // 500 ms.
            Storyboard.SetTargetName(da, this.Name);
            Storyboard.SetTargetProperty(da, new PropertyPath(UIElement.OpacityProperty));
            story.Children.Add(da);
            this.BeginStoryboard(story);
        }

        private void OnTitleLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MainVM == null)
                return;

            // DragMove lets the user drag the window by its title area; afterwards the
            // application's main window gets a fixed size, 550 by 311 while the no-device message
            // shows and 600 by 528 otherwise.
            DragMove();
            if (MainVM.IsShowNoDeviceMsg == true)
            {
                System.Windows.Application.Current.MainWindow.Height = 311.0;
                System.Windows.Application.Current.MainWindow.Width = 550.0;
            }
            else
            {
                System.Windows.Application.Current.MainWindow.Height = 528.0;
                System.Windows.Application.Current.MainWindow.Width = 600.0;
            }

            e.Handled = true;
        }

        private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StartIPCServer()
        {
            IDictionary channelProperties = new Hashtable();
            channelProperties["portName"] = "EPMAlertList";
            // Opens an IPC port named EPMAlertList whose authorizedGroup is the current Windows
            // account name, using a binary formatter at TypeFilterLevel.Low.
            channelProperties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;

            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;

            IpcServerChannel serverChannel = new IpcServerChannel(channelProperties, serverProvider);
            ChannelServices.RegisterChannel(serverChannel, false);

            // AlertListParam is published as a Singleton at the URI alertListParam, so every
            // client call reaches one server instance; this window then listens on its static
            // AlertListUpdater event.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(AlertListParam), "alertListParam",WellKnownObjectMode.Singleton);
            AlertListParam.AlertListUpdater += new AlertListParam.AlertListUpdateHandler(OnUpdateAlerts);
        }

        private void OnUpdateAlerts()
        {
                // BeginInvoke queues the refresh on the application's dispatcher, so
                // AlertManagerVM.UpdateAlerts runs on the UI thread whichever thread raises the
                // event, and the raiser does not wait for it.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {                                       
                    AlertManagerVM.Instance.UpdateAlerts();                    
                }));
        }

        private void OnAlertSetting(object sender, RoutedEventArgs e)
        {
            // Starts the executable in the installed folder with the /Go:PrinterAlert argument;
            // any launch failure is swallowed, so the click then does nothing.
            string calPath = string.Format("{0}\\EasyPrinterManagerV2.exe", AppConfiguration.EPMInstalledFolder);
            try
            {
                string arg = " /Go:PrinterAlert";
                Process.Start(calPath, arg);
            }
            catch (Exception)
            { }            
        }
    }
}
