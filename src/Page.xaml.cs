/*
 * Loads the menu XML from the path given by App, creates one ImageControl per MenuItem element at
 * its stated position and angle, then uses a 100 ms one-shot timer to make every item visible and
 * mark the application as loaded. The download runs asynchronously from the Loaded event, so items
 * appear only after the completion handler runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Net;
using System.Xml.Linq;
using System.Diagnostics;
using System.Windows.Threading;
using System.Linq;

namespace ReflectionIT.Silverlight.RollMenu
{
    public partial class Page : UserControl
    {
        private string _menuPath;

        public Page(string menuPath)
        {
            InitializeComponent();

            this._menuPath = menuPath;

            this.Loaded += Page_Loaded;
            this.MouseEnter += new MouseEventHandler(Page_MouseEnter);
        }

        void Page_MouseEnter(object sender, MouseEventArgs e)
        {
            Debug.WriteLine("Page_MouseEnter");
            // Any mouse entry on the page also counts as loaded, which turns on animated
            // roll-overs in ImageControl even if the timer has not fired yet.
            App.IsLoaded = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var wc = new WebClient();
            wc.DownloadStringCompleted += wc_DownloadStringCompleted;
            wc.DownloadStringAsync(new Uri(_menuPath, UriKind.RelativeOrAbsolute));
        }

        private void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                XElement menu = XElement.Parse(e.Result);

                // The query is deferred and runs in the foreach below; each MenuItem needs all six
                // attributes, since a missing one makes Attribute return null and reading Value
                // throws.
                var menuItems = from mi in menu.Elements("MenuItem")
                                select new
                                {
                                    Left = Double.Parse(mi.Attribute("Left").Value),
                                    Top = Double.Parse(mi.Attribute("Top").Value),
                                    Angle = int.Parse(mi.Attribute("Angle").Value),
                                    Image = mi.Attribute("Image").Value,
                                    RollImage = mi.Attribute("RollImage").Value,
                                    NavigateUrl = mi.Attribute("NavigateUrl").Value
                                };


                // Integer division halves the menu Duration for each of the two animation phases,
                // for example 700 becomes 350.
                int duration = (int.Parse(menu.Attribute("Duration").Value) / 2);

                foreach (var mi in menuItems)
                {
                    ImageControl ic = new ImageControl(duration, mi.Image, mi.RollImage);
                    ic.Angle = mi.Angle;
                    ic.NavigateUrl = mi.NavigateUrl;

                    this.MyCanvas.Children.Add(ic);

                    Canvas.SetLeft(ic, mi.Left);
                    Canvas.SetTop(ic, mi.Top);
                }

                DispatcherTimer t = new DispatcherTimer();
                t.Interval = new TimeSpan(0, 0, 0, 0, 100);
                t.Tick += new EventHandler(t_Tick);
                t.Start();
            }
            else
            {
                MessageBox.Show(e.Error.Message);
            }
        }

        void t_Tick(object sender, EventArgs e)
        {
            Debug.WriteLine("Page_Tick");

            DispatcherTimer t = sender as DispatcherTimer;
            // Stopping on the first tick makes the timer fire only once.
            t.Stop();

            foreach (ImageControl ic in this.MyCanvas.Children)
            {
                ic.Start();
            }

            App.IsLoaded = true;
        }

    }
}
