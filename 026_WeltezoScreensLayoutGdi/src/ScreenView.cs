using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Weltezo.Menus;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Framework;
using Screen = Weltezo.Screens.Framework.Screen;

namespace Weltezo.Screens.Layout.Gdi
{
    /// <summary>
    /// The ScreenLayoutView is the main Control implementation for managing a screen output.  It renders based on 
    /// screen layout information coming from a ScreenInfoBuilder than interprets MenuScreen information from a menu
    /// stack
    /// </summary>
    public partial class ScreenView : Screen, IScreenView, IScreenLayoutView
    {
        private GdiScreenViewHelper helper;

        /// <summary>
        /// Sets up the basic ScreenLayout form and then defers to the ScreenLayoutViewHelper for "common" code like connecting to events
        /// </summary>
        /// <param name="hardwareId">The id of the Screen instance appearing in the CanDo project</param>
        /// <param name="group">The Screen group name</param>
        /// <param name="index">The Screen index</param>
        public ScreenView(int hardwareId, Int32 hardwareIndex, String group, int index )
            : base()
        {
            InitializeComponent();

            // Created first because ScreenGroup, ScreenIndex and the other properties below
            // forward to the helper.
            helper = new GdiScreenViewHelper(this);
            ScreenId = hardwareId; // Needs to be here to set up change events correctly;
            HardwareIndex = hardwareIndex;
            ScreenGroup = group ;
            ScreenIndex = index;

            // Invalidating the view itself also triggers RedrawScreen.
            Invalidated += new InvalidateEventHandler(ScreenLayoutView_Invalidated);
        }

        void ScreenLayoutView_Invalidated(object sender, InvalidateEventArgs e)
        {
            RedrawScreen();
        }

        public void CurrentLayoutChanged(object sender, EventArgs e)
        {
            helper.CurrentLayoutChanged(sender, e);
        }

        public ScreenLayoutInfoNode CurrentLayoutInfo
        {
            get { return helper.CurrentLayoutInfo; }
        }

        public string ScreenGroup
        {
            get
            {
                return helper.ScreenGroup;
            }
            set
            {
                helper.ScreenGroup = value;
            }
        }

        public int ScreenIndex
        {
            get
            {
                return helper.ScreenIndex;
            }
            set
            {
                helper.ScreenIndex = value;
            }
        }



        public Dictionary<string, ScreenControlFactory> ControlFactory
        {
            get
            {
                return helper.ControlFactory;
            }
            set
            {
                helper.ControlFactory = value;
            }
        }


        public MenuStack MenuStack
        {
            get
            {
                return helper.MenuStack;
            }
            set
            {
                helper.MenuStack = value;

                // Ensure we have the designer set even if we have the same stack
                // (i.e. this takes care of enabling the overlay click areas)
                helper.SetScreenLayout();
            }
        }

        protected override void OnScreenSizeChanged()
        {
            if (InvokeRequired)
            {
                // Marshals to the UI thread with a blocking Invoke and re-enters this method
                // there, so the caller waits until the resize is done.
                Invoke(new VoidHandler(() => { OnScreenSizeChanged(); }));
                return;
            }
            // The control size follows ScreenWidth and ScreenHeight before the base is notified.
            Size = new Size(ScreenWidth, ScreenHeight);

            base.OnScreenSizeChanged();
        }


        /// <summary>
        /// The Form override to call Dispose on the ScreenLayoutViewHelper and for cleaning up resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The helper is disposed on both paths, including the finalizer path where disposing
            // is false.
            helper.Dispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void IScreenView.Show()
        {
            // The explicit interface implementation routes IScreenView.Show to Control.Show.
            base.Show();
        }

    }
}
