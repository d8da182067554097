// Stand-in for the Silverlight 2 plug-in and runtime: Plugin starts the Application and runs a
// dispatcher on a virtual clock, driven by typed commands; nothing is drawn, XAML views load with
// Portable.Xaml, and the browser and message box print to the output.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Portable.Xaml;
using Portable.Xaml.Markup;

[assembly: XmlnsDefinition(System.Windows.Plugin.Xmlns, "System.Windows")]
[assembly: XmlnsDefinition(System.Windows.Plugin.Xmlns, "System.Windows.Controls")]
[assembly: XmlnsDefinition(System.Windows.Plugin.Xmlns, "System.Windows.Media")]
[assembly: XmlnsDefinition(System.Windows.Plugin.Xmlns, "System.Windows.Media.Animation")]

namespace System.Windows
{
    public static class Plugin
    {
        public const string Xmlns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly List<(TimeSpan At, Action Action)> _queue = new();
        private static TimeSpan _now;
        private static Application _app;
        internal static TextWriter Out;

        public static int Main(string[] args) => Run(args, Console.In, Console.Out);

        public static int Run(string[] initParams, TextReader input, TextWriter output)
        {
            Out = output;
            _queue.Clear();
            _now = TimeSpan.Zero;
            try
            {
                var pairs = string.Join(",", initParams).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2));
                _app = (Application)Activator.CreateInstance(typeof(Plugin).Assembly.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
                Invoke(() => _app.OnStartup(new StartupEventArgs { InitParams = pairs.ToDictionary(p => p[0], p => p.Last()) }));
                var page = (UserControl)_app.RootVisual;
                Invoke(page.OnLoaded);
                var items = ((Panel)page.Content).Children;
                bool overPage = true;
                for (string line = "wait 0"; line != null; line = input.ReadLine())
                {
                    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var item = words.Length > 1 && words[0] != "wait" ? Path(items[int.Parse(words[1])]).ToList() : null;
                    switch (words.FirstOrDefault())
                    {
                        case "wait":
                            Advance(int.Parse(words[1]));
                            break;
                        case "enter":
                            if (!overPage)
                            {
                                Invoke(page.OnMouseEnter);
                            }
                            overPage = true;
                            item.ForEach(e => Invoke(e.OnMouseEnter));
                            break;
                        case "leave":
                            item.ForEach(e => Invoke(e.OnMouseLeave));
                            break;
                        case "out":
                            overPage = false;
                            Invoke(page.OnMouseLeave);
                            break;
                        case "click":
                            Invoke(item.Last().OnMouseLeftButtonDown);
                            break;
                    }
                    Advance(0);
                    for (int i = 0; i < items.Count; i++)
                    {
                        var image = (Image)Path(items[i]).Last();
                        var transforms = ((TransformGroup)image.RenderTransform).Children;
                        output.WriteLine(FormattableString.Invariant($"item {i}: left={items[i].Left} top={items[i].Top} z={items[i].ZIndex} angle={transforms.OfType<RotateTransform>().First().Angle} opacity={image.Opacity} scale={transforms.OfType<ScaleTransform>().First().ScaleX} image={((BitmapImage)image.Source).UriSource}"));
                    }
                }
                Invoke(_app.OnExit);
                return 0;
            }
            catch (Exception ex)
            {
                output.WriteLine("unhandled: " + ex);
                return 1;
            }
        }

        internal static void After(TimeSpan delay, Action action) => _queue.Insert(_queue.Count(q => q.At <= _now + delay), (_now + delay, action));

        private static void Advance(int milliseconds)
        {
            var end = _now + TimeSpan.FromMilliseconds(milliseconds);
            while (_queue.Count > 0 && _queue[0].At <= end)
            {
                var next = _queue[0];
                _queue.RemoveAt(0);
                _now = next.At;
                Invoke(next.Action);
            }
            _now = end;
        }

        private static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var e = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = ex };
                _app.OnUnhandledException(e);
                if (!e.Handled)
                {
                    throw;
                }
            }
        }

        private static IEnumerable<UIElement> Path(UIElement element)
        {
            for (; element != null; element = element is UserControl control ? control.Content : (element as Panel)?.Children.FirstOrDefault())
            {
                yield return element;
            }
        }
    }

    public class Application
    {
        public UIElement RootVisual { get; set; }
        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var settings = new XamlObjectWriterSettings { RootObjectInstance = component, ExternalNameScope = component as INameScope, RegisterNamesOnExternalNamescope = true };
            using (var stream = component.GetType().Assembly.GetManifestResourceStream(resourceLocator.OriginalString))
            {
                XamlServices.Transform(new XamlXmlReader(stream), new XamlObjectWriter(new XamlSchemaContext(), settings));
            }
            if (component is FrameworkElement owner)
            {
                owner.Resources.OfType<Storyboard>().ToList().ForEach(s => s.Owner = owner);
            }
        }

        internal void OnStartup(StartupEventArgs e) => this.Startup?.Invoke(this, e);
        internal void OnExit() => this.Exit?.Invoke(this, EventArgs.Empty);
        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e) => this.UnhandledException?.Invoke(this, e);
    }

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public static class MessageBox
    {
        /// <summary>
        /// This stub writes the text to the plug-in output with a "message: " prefix; Silverlight
        /// instead shows a modal message box.
        /// </summary>
        public static void Show(string messageBoxText) => Plugin.Out.WriteLine("message: " + messageBoxText);
    }

    public class UIElement
    {
        internal double Left, Top;
        internal int ZIndex;
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }
        public event MouseEventHandler MouseEnter, MouseLeave;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        internal void OnMouseEnter() => this.MouseEnter?.Invoke(this, new MouseEventArgs());
        internal void OnMouseLeave() => this.MouseLeave?.Invoke(this, new MouseEventArgs());
        internal void OnMouseLeftButtonDown() => this.MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs());
    }

    public class FrameworkElement : UIElement, INameScope
    {
        private readonly Dictionary<string, object> _names = new();
        public List<object> Resources { get; } = new();
        public event EventHandler<RoutedEventArgs> Loaded;
        public object FindName(string name) => this._names.GetValueOrDefault(name);
        public void RegisterName(string name, object scopedElement) => this._names[name] = scopedElement;
        public void UnregisterName(string name) => this._names.Remove(name);
        internal void OnLoaded() => this.Loaded?.Invoke(this, new RoutedEventArgs());
    }
}

namespace System.Windows.Controls
{
    [ContentProperty("Content")]
    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new();
    }

    public class Grid : Panel
    {
    }

    public class Canvas : Panel
    {
        public static void SetLeft(UIElement element, double length) => element.Left = length;
        public static void SetTop(UIElement element, double length) => element.Top = length;
        public static void SetZIndex(UIElement element, int value) => element.ZIndex = value;
        public static int GetZIndex(UIElement element) => element.ZIndex;
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }
}

namespace System.Windows.Media
{
    public class ImageSource
    {
    }

    public class Transform
    {
    }

    [ContentProperty("Children")]
    public class TransformGroup : Transform
    {
        public List<Transform> Children { get; } = new();
    }

    public class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
    }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) => this.UriSource = uriSource;
        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) => new KeyTime { TimeSpan = timeSpan };
    }

    public class SplineDoubleKeyFrame
    {
        public KeyTime KeyTime { get; set; }
        public double Value { get; set; }
    }

    [ContentProperty("KeyFrames")]
    public class DoubleAnimationUsingKeyFrames
    {
        internal string TargetName, TargetProperty;
        public List<SplineDoubleKeyFrame> KeyFrames { get; } = new();
    }

    [ContentProperty("Children")]
    public class Storyboard
    {
        internal FrameworkElement Owner;
        private int _run;
        public List<DoubleAnimationUsingKeyFrames> Children { get; } = new();
        public event EventHandler Completed;
        public static void SetTargetName(DoubleAnimationUsingKeyFrames element, string name) => element.TargetName = name;
        public static void SetTargetProperty(DoubleAnimationUsingKeyFrames element, string path) => element.TargetProperty = path;

        public void Begin()
        {
            int run = ++this._run;
            // Silverlight interpolates each animated property between key frames over time. This
            // stub sets each target straight to its last key frame value once the longest key time
            // has passed on the virtual clock. Calling Begin again makes any pending earlier run
            // do nothing.
            Plugin.After(this.Children.SelectMany(a => a.KeyFrames).Max(k => k.KeyTime.TimeSpan), () =>
            {
                if (run == this._run)
                {
                    foreach (var animation in this.Children)
                    {
                        object target = this.Owner.FindName(animation.TargetName);
                        target.GetType().GetProperty(animation.TargetProperty).SetValue(target, animation.KeyFrames.Last().Value);
                    }
                    this.Completed?.Invoke(this, EventArgs.Empty);
                }
            });
        }
    }
}

namespace System.Windows.Ink
{
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public class HtmlWindow
    {
        /// <summary>
        /// This stub only prints the address to the plug-in output; Silverlight's Navigate sends
        /// the browser to it.
        /// </summary>
        public void Navigate(Uri navigateToUri) => Plugin.Out.WriteLine("navigate: " + navigateToUri.OriginalString);
        /// <summary>
        /// This stub only prints the script text; Silverlight's Eval runs the JavaScript in the
        /// hosting page.
        /// </summary>
        public void Eval(string code) => Plugin.Out.WriteLine("eval: " + code);
    }
}

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        private int _run;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;
        public void Start() => this.Schedule(++this._run);
        public void Stop() => this._run++;

        private void Schedule(int run)
        {
            // Ticks come from the plug-in's virtual clock, which moves only when Plugin advances
            // it. In Silverlight, ticks follow real elapsed time.
            Plugin.After(this.Interval, () =>
            {
                if (run == this._run)
                {
                    this.Schedule(run);
                    this.Tick?.Invoke(this, EventArgs.Empty);
                }
            });
        }
    }
}

namespace System.Net
{
    public class WebClient
    {
        public event EventHandler<DownloadStringCompletedEventArgs> DownloadStringCompleted;

        public void DownloadStringAsync(Uri address)
        {
            var e = new DownloadStringCompletedEventArgs();
            try
            {
                // Silverlight's WebClient downloads in the background. This stub reads the file or
                // fetches the address synchronously right here, and only the completed event is
                // deferred onto the virtual queue. A relative address resolves against the
                // application's base directory.
                var uri = new Uri(new Uri(AppContext.BaseDirectory), address);
                e.Result = uri.IsFile ? File.ReadAllText(uri.LocalPath) : new HttpClient().GetStringAsync(uri).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                e.Error = ex;
            }
            System.Windows.Plugin.After(TimeSpan.Zero, () => this.DownloadStringCompleted?.Invoke(this, e));
        }
    }

    public class DownloadStringCompletedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
        public string Result { get; internal set; }
    }
}
