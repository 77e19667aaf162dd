/*
 * Skinnable control that lists shape menu items and turns a click on any button inside it into
 * menu input. The Shapes collection is created once and refilled in place from the "Shapes" layout
 * property, while the "MenuManager" property supplies the target for clicks. Property handling is
 * re-posted to the dispatcher when it arrives off the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Weltezo.Menus;
using MenuItem = Weltezo.Menus.MenuItem;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("shapeListControl")]
    public class ShapeListControl : SkinableScreenControl
    {
        private ListBox shapeList;
        public ListBox ShapeList
        {
            get { return shapeList; }
            set { if (shapeList != value) { shapeList = value; } }
        }

        public static readonly DependencyProperty ShapesProperty = DependencyProperty.RegisterAttached("Shapes", typeof(ObservableCollection<MenuItem>), typeof(ShapeListControl), new FrameworkPropertyMetadata(null));
        public ObservableCollection<MenuItem> Shapes
        {
            get { return (ObservableCollection<MenuItem>)GetValue(ShapesProperty); }
            set
            { 
                SetValue(ShapesProperty, value); 
            }
        }

        private MenuManager menuManager;
        public MenuManager MenuManager
        {
            get { return menuManager; }
            set { menuManager = value; }
        }

        static ShapeListControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShapeListControl), new FrameworkPropertyMetadata(typeof(ShapeListControl)));
        }

        public ShapeListControl()
        {
            // The collection is created here and this class never replaces it, so bindings to
            // Shapes keep seeing the same instance that UpdateShapes refills.
            this.Shapes = new ObservableCollection<MenuItem>();
            
            // Click is a bubbling routed event, so this handler receives clicks from buttons
            // anywhere in the control's visual tree.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(shapeListItem_Click));
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                if (this.Dispatcher.CheckAccess() == true)
                {
                    if (this.Properties.ContainsKey("Shapes"))
                    {
                        // A value that is not an IEnumerable of MenuItem becomes null, which
                        // empties the list.
                        this.UpdateShapes(this.Properties["Shapes"].Value as IEnumerable<MenuItem>);
                    }
                    if (this.Properties.ContainsKey("MenuManager"))
                    {
                        this.MenuManager = this.Properties["MenuManager"].Value as MenuManager;
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
                }
            }
        }

        public void UpdateShapes(IEnumerable<MenuItem> newShapes)
        {
            // Clearing and adding raise collection-change notifications on the same instance, and
            // a null argument leaves the list empty.
            var currentShapes = this.Shapes;

            currentShapes.Clear();

            if (newShapes != null)
            {
                foreach (var newShape in newShapes)
                {
                    currentShapes.Add(newShape);
                }
            }
        }

        protected void shapeListItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.MenuManager != null && e.OriginalSource is Button)
            {
                // The button's CommandParameter is taken as the shape name, and a non-string
                // parameter yields null.
                var shapeName = (e.OriginalSource as Button).CommandParameter as string;

                // A down event followed by an up event, both tagged with the source
                // ShapeListControl, reproduces a complete press and release of a button for the
                // menu manager.
                this.MenuManager.InjectInput(MenuEventTypes.OnButtonDown, "ShapeListControl", shapeName, 0);
                this.MenuManager.InjectInput(MenuEventTypes.OnButtonUp, "ShapeListControl", shapeName, 0);
            }
        }
    }
}
