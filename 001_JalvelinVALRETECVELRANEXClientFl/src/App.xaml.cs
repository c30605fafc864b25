using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.Automation;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Ink;
using System.Windows.Media.Animation;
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
            this.UnhandledException += this.Application_UnhandledException;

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
                if (e != null && e.InitParams != null)
                {
                    ParseInitParameters(e.InitParams);
                }

                this.RootVisual = new MainPage();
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
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // When running outside of the debugger the exception is handled and reported in the abort window.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // If this exception is known to be harmless then ignore it
                if (e.ExceptionObject is System.InvalidOperationException && 
                    !string.IsNullOrEmpty(e.ExceptionObject.StackTrace) && 
                    e.ExceptionObject.StackTrace.Contains("IO.FileStream.Finalize()") && 
                    e.ExceptionObject.StackTrace.Contains("Windows.SaveFileStream.Dispose") && 
                    e.ExceptionObject.StackTrace.Contains("Windows.Hosting.NativeHost.VerifyThread"))
                {
                    e.Handled = true;
                    return;
                }
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ShowAbortWindow(e); });
            }
        }

        // Using the exception information an error is raised via the DOM.
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                String errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", "\\n");

                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {

            }
        }

        // Using the exception information the abort window is shown.
        // Called By: #Application_UnhandledException
        private void ShowAbortWindow(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                if (!AbortApp.IsAborted())
                {

                    string innerException = string.Empty;
                    if (e.ExceptionObject.InnerException != null)
                    {
                        innerException = e.ExceptionObject.InnerException.Message + e.ExceptionObject.InnerException.StackTrace;
                    }
                    innerException = innerException + "Outer Exception: " + e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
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
