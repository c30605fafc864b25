using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Serialization;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell;
using Jalvelin.VALRETEC.VELRANEX.Client.FlexShell;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;


namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    /// <summary>
    /// Silverlight client application. 
    /// </summary>
    public partial class App : Application
    {
		public static string UserGroupKey = "6A1B0E42-60B4-4261-AA2D-66EC2840133C";	// Parameter key for initialization params
		public static string UserGroupAdministrators = "D5DFAEFC-FC9C-4821-BC16-BC4D12A197BF";
		public static string UserGroupOperators = "57FCA097-85BF-4970-AB36-EAF70C2E0A38";

        public static string Module = "Module";
        public static string Tab = "Tab";

        public static string FrameIPKey = "FrameIP";          // The key in our parameter dictionary for the IP address of a frame.
        public static string FrameNameKey = "FrameName";      // The key in our parameter dictionary for the user-friendly name of a frame.
        public static string FrameDescriptionKey = "FrameDescription";
                                                              
        public static IDictionary<string, string> InitParams = null; // used to see if we started with 'Module' parameter

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.DispatcherUnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        public IShellManagement ShellManager
        {
            get { return ShellManagerRetriever.ShellManager; }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // The plug-in host's dispatcher is the UI thread's: take it here, before a socket
                // thread of an adapter first asks for it.
                _ = Deployment.Current;

                // The parts (shell modules) of every assembly of the program, for MEF imports.
                AppDomain.CurrentDomain.SetData("CompositionContainer", new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "Jalvelin.VALRETEC.*.dll")));

                if (e != null && e.Args != null)
                {
                    ParseInitParameters(e.Args.Select(a => a.Split(new[] { '=' }, 2)).Where(a => a.Length == 2).ToDictionary(a => a[0], a => a[1]));
                }

                this.MainWindow = new Window { Content = new MainPage() };
                this.MainWindow.Show();
                ShellManager.LoadNextShellContent();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        private void ParseInitParameters(IDictionary<string, string> initParams)
        {
            InitParams = initParams;

            // See if we are to jump to a specific page

            if (InitParams.ContainsKey(UserGroupKey))
            {
                if (InitParams[UserGroupKey] == UserGroupAdministrators || InitParams[UserGroupKey] == UserGroupOperators)
                {
                    ShellManager.NextShellContent = "FlexShell";
                    // The page's user is the group's own account (UserProfileManager's defaults).
                    bool administrators = InitParams[UserGroupKey] == UserGroupAdministrators;
                    CurrentUserRetriever.Instance.CurrentUser.Profile = new LocalUserProfile
                    {
                        Name = administrators ? "Administrator" : "Operator",
                        Group = administrators ? UserGroup.Administrator : UserGroup.Operator
                    };

                    string moduleParameter = null;
                    InitParams.TryGetValue(Module, out moduleParameter);
                    if (moduleParameter != null)
                    {
                        string[] moduleItems = moduleParameter.Split(':');
                        int itemCount = moduleItems.Count();
                        if (itemCount > 0)
                        {
                            FlexInfo.Instance.ModuleInfo = new FlexInfo.Module();
                            FlexInfo.Instance.ModuleInfo.Slot = moduleItems[0];  // slot
                        }
                        if (itemCount >= 2)
                        {
                            string[] familyProduct = moduleItems[1].Split('.');
                            FlexInfo.Instance.ModuleInfo.Family = int.Parse(familyProduct[0]);  // family
                            FlexInfo.Instance.ModuleInfo.Product = int.Parse(familyProduct[1]);  // product
                            FlexInfo.Instance.Container = FlexInfo.GoToCommand.Configuration;
                        }
                        if (itemCount >= 3)
                        {
                            if (String.Compare(moduleItems[2], FlexInfo.GoToCommand.ConfigurationFaults, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                FlexInfo.Instance.Container = FlexInfo.GoToCommand.ConfigurationFaults;
                            }
                        }
                    }
                    else
                    {
                        string initTab = null;
                        InitParams.TryGetValue(Tab, out initTab);
                        if (initTab != null)
                        {
                            if (String.Compare(initTab, FlexInfo.GoToCommand.FaultLog, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                FlexInfo.Instance.Container = FlexInfo.GoToCommand.FaultLog;
                            }
                            if (String.Compare(initTab, FlexInfo.GoToCommand.ActiveFaults, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                FlexInfo.Instance.Container = FlexInfo.GoToCommand.ActiveFaults;
                            }
                        }
                    }
                }
            }
        }

        // Occurs upon completion of client browser session including:
        // -- Web browser closing.
        // -- Navigation within same tab to a page outside of parent instance (Silverlight OOB instance).
        // -- Failed to launch the Silverlight instance.
        // _Do not_ try to launch a dialog, message, or window, or use child controls/elements within this method.
        // Called By:  System.Windows.Application at client exit event
        private void Application_Exit(object sender, EventArgs e)
        {
            try
            {
                HtmlPage.Window.Invoke("closePopup");
            }
            catch // in case popup window is closed before Silverlight app takes down devices, quietly catch any errors
            {
            }
        }

        // Occurs when functions operating within the Silverlight application catch an exception not otherwise explictly handled.
        // While Application#UnhandledException is its parent, ApplicationUnhandledExceptionEventHandler is the corresponding signature for overriding.
        // Called By: System.Windows.Application at exception event handled
        private void Application_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // When running outside of the debugger the exception is handled and reported in the abort window.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // If this exception is known to be harmless then ignore it
                if (e.Exception is System.InvalidOperationException && 
                    !string.IsNullOrEmpty(e.Exception.StackTrace) && 
                    e.Exception.StackTrace.Contains("IO.FileStream.Finalize()") && 
                    e.Exception.StackTrace.Contains("Windows.SaveFileStream.Dispose") && 
                    e.Exception.StackTrace.Contains("Windows.Hosting.NativeHost.VerifyThread"))
                {
                    e.Handled = true;
                    return;
                }
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ShowAbortWindow(e); });
            }
        }

        // Using the exception information an error is raised via the DOM.
        private void ReportErrorToDOM(DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                String errorMsg = e.Exception.Message + e.Exception.StackTrace;
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", "\\n");

                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {

            }
        }

        // Using the exception information the abort window is shown.
        // Called By: #Application_UnhandledException
        private void ShowAbortWindow(DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                if (!AbortApp.IsAborted())
                {

                    string innerException = string.Empty;
                    if (e.Exception.InnerException != null)
                    {
                        innerException = e.Exception.InnerException.Message + e.Exception.InnerException.StackTrace;
                    }
                    innerException = innerException + "Outer Exception: " + e.Exception.Message + e.Exception.StackTrace;
                    innerException = innerException.Replace('"', '\'').Replace("\r\n", "\\n");

                    const string text = "The user interface has encountered a problem and needs to close." + "\n" +
                                        "We are sorry for the inconvenience." + "\n" + 
                                         "Please refresh your browser and try again.";

                    AbortApp abort = new AbortApp();

                    // first try to turn off devices
                    abort.TerminateAdapters();

                    abort.Display("User Interface Error", text, innerException);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
