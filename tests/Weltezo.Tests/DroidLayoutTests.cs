using System;
using System.IO;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Weltezo.Menus;
using Weltezo.Screens.Droid.Layout;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>The menu system shares one static executor, so these run apart from the other menu tests.</summary>
    [Collection("Menu system")]
    public class DroidLayoutTests
    {
        [Fact]
        public void DroidScreenManagerBuildsTheMenuLayoutIntoAndroidViews()
        {
            // the test thread is the UI thread; the screen is added before the menus load, as the remote starts
            Looper.PrepareMainLooper();
            // the control factories are the process's: a new screen manager starts from none
            DroidScreenManager.ControlFactory.Clear();
            var screens = new DroidScreenManager();
            var menus = new MenuManager();
            screens.MenuSystem = menus;
            var view = screens.AddScreen(new Activity(), 0, "Phone", 0, "Main");

            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "droid-" + Guid.NewGuid()));
            File.WriteAllText(Path.Combine(folder.FullName, "menus.xml"),
                "<weltezo.menus><mainMenu id='Remote' stack='Primary'><screens>" +
                "<screenLayout id='Main' screenGroup='Phone' screenIndex='0'><rows>" +
                "<row height='30%'><screenRegion><control type='Blank'/></screenRegion></row>" +
                "<row><columns>" +
                "<column width='40'><screenRegion><control type='Blank'/></screenRegion></column>" +
                "<column width='auto'><screenRegion><control type='Unknown'/></screenRegion></column>" +
                "</columns></row></rows></screenLayout></screens></mainMenu></weltezo.menus>");
            menus.LoadMenuFolder(folder, name => null);
            Assert.Empty(menus.MenuLoadErrors);
            // the layout is built on the UI thread
            Assert.Equal(0, view.ChildCount);
            Looper.MainLooper.RunPending();

            // rows stack vertically, a percentage is a share of the height
            Assert.Equal(1, view.ChildCount);
            var rows = Assert.IsType<ScreenPanel>(view.GetChildAt(0));
            Assert.Equal(Orientation.Vertical, rows.Orientation);
            Assert.Equal(2, rows.ChildCount);
            var top = (LinearLayout.LayoutParams)Assert.IsType<ScreenBlankControl>(rows.GetChildAt(0)).LayoutParameters;
            Assert.Equal(0, top.Height);
            Assert.Equal(0.3f, top.Weight, 3);
            // no height: it wraps its content and shares what is left
            Assert.Equal(ViewGroup.LayoutParams.WrapContent, rows.GetChildAt(1).LayoutParameters.Height);
            Assert.Equal(1f, ((LinearLayout.LayoutParams)rows.GetChildAt(1).LayoutParameters).Weight);

            // columns line up horizontally: 40 dips, then the width of its content
            var columns = Assert.IsType<ScreenPanel>(rows.GetChildAt(1));
            Assert.Equal(Orientation.Horizontal, columns.Orientation);
            var fixedColumn = (LinearLayout.LayoutParams)Assert.IsType<ScreenBlankControl>(columns.GetChildAt(0)).LayoutParameters;
            Assert.Equal(40, fixedColumn.Width);
            Assert.Equal(0f, fixedColumn.Weight);
            // a control type no factory makes shows the error placeholder
            var placeholder = Assert.IsType<TextView>(columns.GetChildAt(1));
            Assert.Contains("Unknown", placeholder.Text);
            Assert.Equal(ViewGroup.LayoutParams.WrapContent, placeholder.LayoutParameters.Width);
        }
    }
}
