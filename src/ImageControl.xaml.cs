/*
 * Shows one rotated menu image that rolls over to a second image when the mouse enters and back
 * when it leaves, and navigates the browser to NavigateUrl on click. A small state machine in
 * _myState drives one storyboard in two phases per direction: the key frame first goes to 0, then
 * the image source is swapped and it goes to 1. Storyboard1_Completed chains the first phase into
 * the second, and the mouse handlers can interrupt a running phase and pick the next one from the
 * current state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Browser;

namespace ReflectionIT.Silverlight.RollMenu
{
    public partial class ImageControl : UserControl
    {
        public string NavigateUrl { get; set; }

        /// <summary>
        /// Started1 and Reverse1 are the first phases, animating toward 0; Started2 and Reverse2
        /// are the second, animating toward 1 with the roll or normal image shown.
        /// </summary>
        enum MyStates { Normal, Started1, Started2, Reverse1, Reverse2 };

        MyStates _myState = MyStates.Normal;

        public ImageControl(int duration, string normalImage, string rollImage)
        {
            InitializeComponent();

            this.Storyboard1.Completed += new EventHandler(Storyboard1_Completed);

            this.image.MouseLeftButtonDown += new MouseButtonEventHandler(image_MouseLeftButtonDown);

            _normalImage = new BitmapImage(new Uri(normalImage, UriKind.Relative));
            _rollImage = new BitmapImage(new Uri(rollImage, UriKind.Relative));

            // Duration is milliseconds per phase; Page passes half the menu Duration, so 600 there
            // gives 300 here and a full roll of 600.
            this.MyKeyFrame.KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, duration));

            _myState = MyStates.Normal;

            // Stays hidden until Page's start timer calls Start.
            this.image.Opacity = 0;
            this.image.Source = _normalImage;
        }

        void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HtmlPage.Window.Navigate(new Uri(NavigateUrl, UriKind.RelativeOrAbsolute));
        }

        private int _angle = 0;
        private ImageSource _normalImage;
        private ImageSource _rollImage;

        public int Angle
        {
            get { return _angle; }
            set
            {
                _angle = value;
                this.MyAngle.Angle = value;
            }
        }

        private void Reverse2()
        {
            _myState = MyStates.Reverse2;

            this.image.Source = _normalImage;

            this.MyKeyFrame.Value = 1;
            this.Storyboard1.Begin();
        }

        private void Reverse1()
        {
            _myState = MyStates.Reverse1;

            this.MyKeyFrame.Value = 0;
            this.Storyboard1.Begin();
        }

        private void Start1()
        {
            _myState = MyStates.Started1;

            this.MyKeyFrame.Value = 0;
            this.Storyboard1.Begin();
        }

        private void Start2()
        {
            _myState = MyStates.Started2;

            this.image.Source = _rollImage;

            this.MyKeyFrame.Value = 1;
            this.Storyboard1.Begin();
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            // Raised by 4 on enter and lowered by 4 on leave so the hovered item draws above its
            // neighbours.
            Canvas.SetZIndex(this, Canvas.GetZIndex(this) + 4);
           
            // Before the application counts as loaded, entering just shows the roll image without
            // animating, marked Started2 so that leaving still rolls back.
            if (!App.IsLoaded)
            {
                _myState = MyStates.Started2;
                this.image.Source = _rollImage;
            }
            else
            {
                switch (_myState)
                {
                    case MyStates.Normal:
                    case MyStates.Reverse2:
                        Start1();
                        break;
                    default:
                        Start2();
                        break;
                }
            }
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            Canvas.SetZIndex(this, Canvas.GetZIndex(this) - 4);
            // Leaving during the first phase jumps straight to Reverse2 because the normal image
            // is still shown; other states keep their running phase.
            switch (_myState)
            {
                case MyStates.Started2:
                    Reverse1();
                    break;
                case MyStates.Started1:
                    Reverse2();
                    break;
            }
        }

        void Storyboard1_Completed(object sender, EventArgs e)
        {
            switch (_myState)
            {
                case MyStates.Started1:
                    Start2();
                    break;
                case MyStates.Reverse1:
                    Reverse2();
                    break;
                case MyStates.Reverse2:
                    _myState = MyStates.Normal;
                    break;
            }
        }

        public void Start()
        {
            this.image.Opacity = 1;
        }
    }
}
