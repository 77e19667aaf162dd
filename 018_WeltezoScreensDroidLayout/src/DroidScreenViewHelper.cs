/*
 * Supplies the Android pieces of the shared screen-layout builder. Panels become ScreenPanel
 * linear layouts, controls come from the registered DroidScreenControlFactory using the parent
 * view's Context, and regions that fail get a TextView placeholder. Layout rebuilds are posted to
 * the owning ScreenView so they run on the UI thread. Section identity is stored on each view as a
 * Guid wrapped in a Java object, since an Android view tag is a Java object. Row and column styles
 * are resolved for the current layout extension, screen group and index, then applied to the panel
 * cell at the same index.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Screens.Droid.Layout
{
	/// <summary>
	/// Droid screen view helper is responsible for handling the screen layout and
	/// control dynamic generaion.
	/// Within this helper the Android (Droid) screen definition is being 
	/// enforced.
	/// </summary>
	internal class DroidScreenViewHelper : ScreenViewHelper<View, ScreenPanel, ScreenPanel>
	{
		internal DroidScreenViewHelper(ScreenView parent) : base(parent)
		{
		}

		#region public properties
		protected ScreenView DroidParent { get { return parent as ScreenView; } }
        #endregion

       /// <summary>
        /// Replaces the current menu layout with the new layout
        /// </summary>
        public override void SetScreenLayout()
		{
            // Android requires views be created on UI thread
            DroidParent.Post(() => DoSetScreenLayout());
		}

		protected override void SetTag(View control, Guid guid)
		{
			control.Tag = new JavaGuid { Id = guid };
		}

		/// <summary>
		/// Returns null for a missing control, a missing tag, or a tag of another type set
		/// elsewhere.
		/// </summary>
		protected override Guid? GetTag(View control)
		{
			if (control != null && control.Tag != null && control.Tag is JavaGuid)
			{
				return ((JavaGuid)control.Tag).Id;
			}

			return null;
		}

		/// <summary>
		/// Only a ScreenView is updated; its first child view is paired with the node's first
		/// child.
		/// </summary>
		protected override void UpdateScreenView(ScreenLayoutInfoNode parentNode, View screenViewControl, ScreenLayoutSection content)
		{
			var screenLayoutView = screenViewControl as ScreenView;

			if (screenLayoutView != null)
			{
				UpdateLayoutSection(content, parentNode.FirstChild(), screenLayoutView.GetChildAt(0));
			}
		}

		/// <summary>
		/// Children of a ScreenView are disposed before being removed; any other control is
		/// disposed itself, and null is ignored.
		/// </summary>
		protected override void ClearControlContent(View parentControl)
		{
			if (parentControl is ScreenView)
			{
				var parentView = parentControl as ScreenView;

				// Ensure that any menu controls have been disposed of
				for (int index = 0; index < parentView.ChildCount; ++index)
				{
					parentView.GetChildAt(index).Dispose();
				}

				parentView.RemoveAllViews();
			}
			else if (parentControl != null)
			{
				parentControl.Dispose();
			}
		}

		/// <summary>
		/// A ScreenView keeps its place and gains the new child; any other parent is replaced by
		/// the new control, so the caller must use the returned view.
		/// </summary>
		protected override View UpdateControlContent(View parentControl, View newControl)
		{
			// Add to the view group
			if (parentControl is ScreenView)
			{
				var parentView = parentControl as ScreenView;

				parentView.AddView(newControl);
			}
			else
			{
				parentControl = newControl;
			}

			return parentControl;
		}

		// Panel
		#region

		protected override void ClearPanelLayoutStyleInfo(ScreenPanel panel, PanelOrientation orientation)
		{
		}

		/// <summary>
		/// Orientation is ignored because a panel's rows or columns are all its direct children in
		/// order.
		/// </summary>
		protected override View GetPanelChild(ScreenPanel panel, PanelOrientation orientation, int index)
		{
			return panel.GetChildAt(index);
		}

		/// <summary>
		/// The index must already hold a view added through AddContentToPanel, since
		/// ScreenPanel.SetLayout reads that cell's layout parameters.
		/// </summary>
		protected override void SetPanelRowStyle(ScreenPanel panel, int index, ScreenLayoutRow row)
		{
			var style = row.GetStyle(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);

			panel.SetLayout(index, style.SizeMode, style.Size);
		}

		protected override void RemovePanelChild(ScreenPanel panel, View control)
		{
			panel.Remove(control);
		}

		protected override bool ArePanelColumnsReadOnly(ScreenPanel panel)
		{
			// never read only
			return false;
		}

		protected override void SetColumnStyle(ScreenPanel panel, int index, ScreenLayoutColumn column)
		{
			var style = column.GetStyle(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);

			panel.SetLayout(index, style.SizeMode, style.Size);
		}

		#endregion

		// Control
		#region

		protected override IScreenControl CreateStackRegionControl(IScreenControl screenControl, ScreenLayoutStackRegion stackRegion)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// A given message wins, then the region id, then a null-region hint. A region with id Main
		/// and no message shows three lines: Error, Main, Has No Definition.
		/// </summary>
		protected override View CreateErrorPlaceholderControl(ScreenLayoutRegion region, string errorMessage)
		{
			var control = new TextView(DroidParent.Context);

			if (!string.IsNullOrEmpty(errorMessage))
			{
				control.Text = errorMessage;
			}
			else if (region != null)
			{
				control.Text = "Error\n" + region.Id + "\nHas No Definition";
			}
			else
			{
				control.Text = "Error\nNull region\nUse the Empty Control";
			}

			return control;
		}

		protected override void SetMargin(ScreenLayoutRegion region, View control)
		{
			// Not applicable -> margins are only applicable to table columns in Gma2
		}

	    protected override void SetRowColumnSpan(ScreenLayoutSection section, View control)
	    {
	        // Not applicable -> row and column spans are only applicable to table columns in Gma2
	    }

	    protected override void AddContentToPanel(ScreenPanel panel, PanelOrientation orientation, int index, View contentControl)
		{
			// Rows stack vertically and columns side by side; orientation is set before Add
			// because ScreenPanel reads it when reapplying a stored size.
			panel.Orientation = orientation == PanelOrientation.Row ? Android.Widget.Orientation.Vertical : Android.Widget.Orientation.Horizontal;

			panel.Add(contentControl, index);
		}

		#endregion

		protected override ScreenPanel CreatePanel()
		{
			return new ScreenPanel(DroidParent.Context);
		}

		/// <summary>
		/// The registered factory must be a DroidScreenControlFactory, since only its Context
		/// overload creates a control; an unknown control type throws from the dictionary lookup.
		/// </summary>
		protected override IScreenControl CreateControl(ScreenLayoutControl layoutControl)
		{
			var factory = (DroidScreenControlFactory)ControlFactory[layoutControl.ControlType];

			return factory.NewControl(DroidParent.Context);
		}

		protected override ScreenPanel CreateScroll(View content, ScrollBarVisibility verticalScroll, ScrollBarVisibility horizontalScroll)
		{
			throw new NotImplementedException();
		}

		public class JavaGuid : Java.Lang.Object
		{
			public Guid Id { get; set; }
		}
	}
}
