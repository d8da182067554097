using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using ReflectionIT.Silverlight.RollMenu;
using Xunit;

namespace MenuApp.Tests
{
    public class MenuTests
    {
        private static string Start(string input, string initParams = "")
        {
            // IsLoaded is static, so it is reset here; without the reset a value left by an
            // earlier test in the same process would carry into this run.
            App.IsLoaded = false;
            var output = new StringWriter();
            Assert.Equal(0, Plugin.Run(new[] { initParams }, new StringReader(input), output));
            return output.ToString();
        }

        private static string Menu(string item)
        {
            string path = Path.GetTempFileName();
            // The item keeps fixed Top, Angle and image attributes, and the caller's text adds or
            // overrides the attribute under test, such as Left="5.5" or the invalid Left="x".
            File.WriteAllText(path, "<Menu Duration=\"500\"><MenuItem Top=\"7\" Angle=\"30\" Image=\"a.png\" RollImage=\"b\" NavigateUrl=\"c\" " + item + " /></Menu>");
            return "MenuSource=" + path;
        }

        // Item 0's z, scale and image after starting and after each command.
        private static string Hover(string input)
        {
            // For "wait 100\nenter 0" three blocks are printed: the opening wait, the wait and the
            // enter. That yields three comma-separated "z scale image" entries.
            return string.Join(",", Regex.Matches(Start(input), @"item 0:.* z=(\S+) .* scale=(\S+) image=Images/(\w+)").Select(m => m.Result("$1 $2 $3")));
        }

        [Fact]
        public void MenuSourceIsPlacedAndShownTogetherAfterTheTimer()
        {
            string hidden = "item 0: left=5.5 top=7 z=0 angle=30 opacity=0 scale=1 image=a.png\n";
            // Three blocks are expected: the opening wait 0, then wait 99 with the item still at
            // opacity 0, then wait 1. The last one reaches 100 ms, where the item becomes visible.
            Assert.Equal(hidden + hidden + hidden.Replace("opacity=0", "opacity=1"), Start("wait 99\nwait 1", Menu("Left=\"5.5\"")));
        }

        [Fact]
        public void MenuXmlIsLoadedWithoutMenuSource()
        {
            Assert.Contains("item 2: left=250 top=10 z=0 angle=5 opacity=1", Start("wait 100"));
        }

        [Fact]
        public void MissingMenuShowsTheErrorAndPlacesNothing()
        {
            Assert.Matches("^message: .*missing.xml'.\n$", Start("wait 100", "MenuSource=missing.xml"));
        }

        [Fact]
        public void BadMenuIsReportedToTheBrowser()
        {
            // The invalid Left value ends as an error string evaluated in the page, no item lines
            // are printed, and Run still returns 0.
            Assert.Matches("^eval: throw new Error\\(\"Unhandled Error in Silverlight 2 Application The input string 'x' was not in a correct format.*\"\\);\n$", Start("", Menu("Left=\"x\"")));
        }

        [Fact]
        public void HoverFlipsToTheRollImageAndBack()
        {
            Assert.Equal("0 1 Home,0 1 Home,4 1 Home,4 0 HomeRoll,4 1 HomeRoll,0 1 HomeRoll,0 0 Home,0 1 Home", Hover("wait 100\nenter 0\nwait 250\nwait 250\nleave 0\nwait 250\nwait 250"));
        }

        [Fact]
        public void LeaveDuringTheFirstHalfNeverShowsTheRollImage()
        {
            Assert.Equal("0 1 Home,0 1 Home,4 1 Home,4 1 Home,0 1 Home,0 1 Home", Hover("wait 100\nenter 0\nwait 100\nleave 0\nwait 250"));
        }

        [Fact]
        public void EnterWhileReturningFollowsTheStates()
        {
            // From Reverse1 straight to the second half, from Reverse2 a new first half.
            Assert.Equal("0 1 Home,0 1 Home,4 1 Home,4 1 HomeRoll,0 1 HomeRoll,4 1 HomeRoll,4 1 HomeRoll,0 1 HomeRoll,0 0 Home,4 0 Home,4 0 HomeRoll", Hover("wait 100\nenter 0\nwait 500\nleave 0\nenter 0\nwait 250\nleave 0\nwait 300\nenter 0\nwait 250"));
        }

        [Fact]
        public void HoverBeforeThePageShowsSwitchesAtOnce()
        {
            Assert.Equal("0 1 Home,4 1 HomeRoll,0 1 HomeRoll,0 0 Home,0 1 Home", Hover("enter 0\nleave 0\nwait 250\nwait 250"));
        }

        [Fact]
        public void FirstMouseEnterOnThePageMarksItLoaded()
        {
            // After "out" the next enter also raises the page's MouseEnter before the item's.
            Assert.Equal("0 1 Home,0 1 Home,4 1 Home,4 0 HomeRoll", Hover("out\nenter 0\nwait 250"));
        }

        [Fact]
        public void ClickNavigatesToTheItemsUrl()
        {
            Assert.Contains("navigate: Products.html\n", Start("wait 100\nclick 1"));
        }
    }
}
