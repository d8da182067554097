/*
 * Starts the roll-menu application by building a Page whose menu file comes from the MenuSource
 * init parameter, falling back to Menu.xml when it is absent, and reports unhandled errors to the
 * hosting browser when no debugger is attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Browser;

namespace ReflectionIT.Silverlight.RollMenu
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared flag read by ImageControl to decide whether mouse-enter animates; Page sets it
        /// true on its first mouse entry or when its one-shot start timer fires.
        /// </summary>
        public static bool IsLoaded;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string menu = null;
            if (e.InitParams.ContainsKey("MenuSource"))
            {
                menu = e.InitParams["MenuSource"];
            }

            this.RootVisual = new Page(menu ?? "Menu.xml");
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (!Debugger.IsAttached)
            {
                e.Handled = true;
                try
                {
                    // The message is escaped to fit inside a double-quoted JavaScript string
                    // literal for Eval: backslashes are doubled, double quotes become single
                    // quotes and every line-break form becomes \n.
                    string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                    errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", @"\n").Replace("\n", @"\n").Replace("\r", @"\n");
                    HtmlPage.Window.Eval("throw new Error(\"" + "Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
