/*
 * Hosts a five-slot wing LCD screen control: a header label showing the page name above five
 * handle slots laid out in fixed columns. Layout properties arrive through OnPropertyChanged and
 * feed setters that ignore unchanged values. A new controller, group name or start index rebuilds
 * the WingHandleGroupView once both a controller and a group exist. Page changes and text updates
 * queue RefreshView, and painting hands the Graphics to the group view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
 [LayoutControl("WingHandleView")]
 public partial class WingHandleView : ScreenControl
 {
  /// <summary>
  /// The replaced group view is disposed, including when the view is set to null on disposal.
  /// </summary>
  protected WingHandleGroupView GroupView {
   get { return groupView; }
   set
   {
    if (groupView!=value) {
     if (groupView!=null) {
      groupView.Dispose();
     }
     groupView = value;
    }
   }
  }

  /// <summary>
  /// Nothing happens until both the controller and the group are known; the group's current page
  /// and the start index seed five new slot views, which are then laid out.
  /// </summary>
  private void InitialiseOrUpdateView()
  {
   if (Handles!=null&&HandleGroup!=null) {
    GroupView = new WingHandleGroupView(Handles, HandleGroup, HandleGroup.Page, HandleStartIndex);
    GroupView.CreateNewViews(5, this);
    this.CalculateCellSizes();
   }
  }

  public WingHandleView()
  {
   InitializeComponent();
   this.Disposed += this.WingHandleView_Disposed;
  }

  private void slot_InvalidateRequired(object sender, EventArgs e)
  {
   this.Invalidate();
  }

  /// <summary>
  /// Nulling HandleGroup unsubscribes PageChanged, and nulling GroupView disposes the slot views.
  /// </summary>
  private void WingHandleView_Disposed(object sender, EventArgs e)
  {
   this.Handles = null;
   this.HandleGroup = null;
   this.GroupView = null;
  }

  /// <summary>
  /// Text and Handles are read only when that property changes; the group name, start index and
  /// count are re-read on every change, and their setters skip unchanged values.
  /// </summary>
  protected override void OnPropertyChanged(string propertyId)
  {
   base.OnPropertyChanged(propertyId);
   string text;
   if (propertyId=="Text") {
    this.PageName = (base.Properties["Text"].Value as string);
   } else {
    if (propertyId=="Handles") {
     this.Handles = (base.Properties["Handles"].Value as HandleController);
    }
   }

   if (base.TryGetPropertyString("HandleGroup", out text)) {
    this.HandleGroupName = text;
   }

   int value;
   if (base.TryGetPropertyInteger("HandleStartIndex", out value)) {
    this.HandleStartIndex = value;
   }
   if (base.TryGetPropertyInteger("HandleCount", out value)) {
    this.HandleCount = value;
   }

  }

  public string PageName {
   get { return pageName; }
   set
   {
    if (pageName!=value) {
     pageName = value;
     this.BeginInvoke(new VoidHandler(RefreshView));
    }
   }
  }

  public string HandleGroupName {
   get { return handleGroupName; }
   set
   {
    if (handleGroupName!=value) {
     handleGroupName = value;
     // Either the name or the controller may arrive first; each setter retries the lookup, so the
     // group resolves once both are present.
     this.HandleGroup = (string.IsNullOrEmpty(handleGroupName)||this.Handles==null) ? null : this.Handles.Group(handleGroupName);
     this.InitialiseOrUpdateView();
     this.BeginInvoke(new VoidHandler(RefreshView));
    }
   }
  }

  public HandleGroup HandleGroup {
   get { return handleGroup; }
   set
   {
    // The old group is always unsubscribed before the new one is subscribed, so reassigning the
    // same group leaves a single subscription.
    if (handleGroup!=null) {
     handleGroup.PageChanged -= handleGroup_PageChanged;
    }
    handleGroup = value;
    if (handleGroup!=null) {
     handleGroup.PageChanged += handleGroup_PageChanged;
    }
   }
  }

  public int HandleStartIndex {
   get { return handleStartIndex; }
   set
   {
    if (handleStartIndex!=value) {
     handleStartIndex = value;
     this.InitialiseOrUpdateView();
     this.BeginInvoke(new VoidHandler(RefreshView));
    }
   }
  }

  /// <summary>
  /// Only refreshes the header; the slot count used when building and laying out the views stays 5.
  /// </summary>
  public int HandleCount {
   get { return handleCount; }
   set
   {
    if (handleCount!=value) {
     handleCount = value;
     this.BeginInvoke(new VoidHandler(RefreshView));
    }
   }
  }

  public HandleController Handles {
   get { return handleController; }
   set
   {
    if (handleController!=value) {
     handleController = value;
     this.HandleGroup = (string.IsNullOrEmpty(handleGroupName)||this.Handles==null) ? null : this.Handles.Group(handleGroupName);
     this.InitialiseOrUpdateView();
    }
   }
  }

  private void handleGroup_PageChanged(object sender, EventArgs e)
  {
   this.BeginRefreshView();
  }

  /// <summary>
  /// Needs a controller; from another thread with a window handle created it queues RefreshView,
  /// otherwise it runs inline.
  /// </summary>
  private void BeginRefreshView()
  {
   if (this.handleController!=null) {
    if (this.InvokeRequired&&this.IsHandleCreated) {
     this.BeginInvoke(new VoidHandler(RefreshView));
     return;
    }
    this.RefreshView();
   }
  }

  private void RefreshView()
  {
   // A page name of "3" shows as "Page: 3"; an empty name clears the label.
   this.label1.Text = (string.IsNullOrEmpty(this.PageName) ? string.Empty : string.Format("Page: {0}", this.PageName));
   this.Invalidate();
  }

  protected override void OnPaint(PaintEventArgs e)
  {
   this.DrawControl(e.Graphics);
  }

  protected override void OnPrint(PaintEventArgs e)
  {
   this.DrawControl(e.Graphics);
  }

  private void DrawControl(Graphics graphics)
  {
   if (GroupView!=null) {
    base.SetGraphicsProperties(graphics);
    this.GroupView.DrawAllViews(graphics);
   }
  }

  /// <summary>
  /// Re-posts itself to the UI thread when called from elsewhere. Each row of the table holds a
  /// column's x position and width. The widths add up to the 192-pixel control, and 1 is taken off
  /// each width to leave a one-pixel gap, so slot 0 spans 0 to 37 and slot 1 starts at 39. The
  /// height is the client height minus the label: 64 - 14 = 50, starting at y = 14.
  /// </summary>
  private void CalculateCellSizes()
  {
   if (this.InvokeRequired) {
    this.BeginInvoke(new VoidHandler(CalculateCellSizes));
   } else {
    if (this.GroupView!=null) {
     int[,] array = {
                        {
                        0,
                        38
                        },
                        {
                        39,
                        37
                        },
                        {
                        77,
                        38
                        },
                        {
                        116,
                        37
                        },
                        {
                        154,
                        38
                        }
                        };
     this.cellSize.Height = (float)(base.ClientSize.Height-this.label1.Height);
     int height = this.label1.Height;
     for (int i = 0; i<5; i++) {
      RectangleF clientRectangle = default(RectangleF);
      clientRectangle.Width = (float)(array[i, 1]-1);
      clientRectangle.Height = this.cellSize.Height;
      clientRectangle.X = (float)array[i, 0];
      clientRectangle.Y = (float)base.ClientRectangle.Top+(float)height;
      // Relies on CreateNewViews having made at least five slot views.
      this.GroupView.HandleViews[i].SetClientRectangle(clientRectangle);
     }
    }
   }
  }

  private WingHandleGroupView groupView;

  private HandleGroup handleGroup;

  private int handleStartIndex;

  private HandleController handleController;

  private string pageName = string.Empty;

  private string handleGroupName = string.Empty;

  private int handleCount = 5;

  private SizeF cellSize = new SizeF(0f, 0f);
 }
}
