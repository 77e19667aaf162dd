/*
 * Lays out three equally weighted UniversalAttributeView wheels in one horizontal row and keeps
 * them bound to a single EditorController. PropertiesChanged delivers the FixtureController and
 * the editor. The Editor setter hands the editor and the current ContextExecutor to every child,
 * and moves this control's wheel view client registration from the old FixtureEditor to the new
 * one. Construction registers the WheelNudge event name with the action provider, and the children
 * fire that event when their top or bottom section is tapped.
 */
using System;
using System.Collections.Generic;

using Weltezo.Menus;
using Weltezo.Menus.Providers;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Droid;
using Weltezo.Screens.Droid.Layout;

namespace AndroidRemote.Controls.AttributeEditor
{
    public class AttributeEditorView : ScreenControl
    {
        public const string ControlId = "AttributeControl";
        /// <summary>
        /// Event name the child wheels fire through their ContextExecutor, with direction and
        /// wheelIndex parameters, when a top or bottom section is tapped.
        /// </summary>
        public const string WheelNudgeEvent = "WheelNudge";

        private EditorController editor;
        #region Child Controls
        /// <summary>
        /// Children in index order 0 to 2; the Editor setter walks this list to push the editor and
        /// executor into each one.
        /// </summary>
        private List<UniversalAttributeView> attributeViews = new List<UniversalAttributeView>();
        #endregion

        #region Constructors
        public AttributeEditorView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public AttributeEditorView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }
        #endregion

        #region Initialization
        private void Initialize()
        {
            var linearLayout = new LinearLayout(Context);

            linearLayout.Orientation = Orientation.Horizontal;

            // Each child's AttributeIndex picks which of the editor's wheel attributes it shows,
            // so the row displays wheel attributes 0, 1 and 2 from left to right.
            for (int i = 0; i < 3; i++)
            {
                var attrView = new UniversalAttributeView(Context, null) { AttributeIndex = i };

                attributeViews.Add(attrView);

                // With weight 1 on all three children, the row's width is shared equally between
                // them.
                var attrParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, 1);

                attrParams.Weight = 1;

                attrView.LayoutParameters = attrParams;
                linearLayout.AddView(attrView);
            }

            this.AddView(linearLayout);

            RegisterInterfaces();
        }
        #endregion

        #region System Action Providers
        protected ActionProvider actionProvider = new ActionProvider();

        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set
            {
                // The outgoing provider is disposed before being replaced, so this control owns
                // whichever provider it currently holds.
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }
        #endregion

        protected void RegisterInterfaces()
        {
            this.Provider.TryRegisterEvent(AttributeEditorView.WheelNudgeEvent);
        }

        #region Editor wrapper
        public EditorController Editor
        {
            get { return editor; }
            set
            {
                if (editor != value)
                {
                    if (editor != null)
                    {
                        editor.FixtureEditor.DeRegisterWheelViewClient(this);
                    }
                    editor = value;
                    foreach (var attributeView in attributeViews)
                    {
                        attributeView.Editor = editor;
                        // The executor is copied into the children only here, so they keep the one
                        // that was current when the editor was assigned.
                        attributeView.ContextExecutor = this.ContextExecutor;
                    }
                    if (editor != null)
                    {
                        editor.FixtureEditor.RegisterWheelViewClient(this);
                    }
                }
            }
        }
        #endregion

        public FixtureController Fixtures { get; set; }

        #region ScreenControl overrides

        #region Full Menu Stack State Changes

        protected override void PropertiesChanged()
        {
            if (this.Properties != null)
            {
                ActionParameter param;

                // Either key may be absent; a missing key leaves the current value in place, and a
                // value of the wrong type throws on the cast.
                if (this.Properties.TryGetValue("FixtureController", out param))
                {
                    this.Fixtures = (FixtureController)param.Value;
                }

                if (this.Properties.ContainsKey("Editor"))
                {
                    this.Editor = (EditorController)this.Properties["Editor"].Value;
                }
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Clearing the editor first deregisters from the FixtureEditor and clears every
            // child's editor before the provider is disposed.
            this.Editor = null;
            this.Provider.Dispose();
            base.Dispose(disposing);
        }

        #endregion
    }
}
