/*
 * WPF control that embeds a WinForms ExpertHandleGroupView through a WindowsFormsHost and shows it
 * only when the surrounding layout window should be visible. Layout properties supply the view's
 * handle controller and an XML description for it to load. Property handling is re-posted to the
 * dispatcher when it arrives on another thread.
 */
using System;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Screens.Gdi;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Layout;
using System.Xml;
using Weltezo.Screens.Gdi.Hud;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Touch.Helper.Converter;
using System.Windows;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("HudView")]
    public class HudHost : Weltezo.Screens.Layout.Wpf.ScreenControl
    {
        WindowsFormsHost host;
        ExpertHandleGroupView hudGroupView = null;

        public HudHost()
        {
            host = new System.Windows.Forms.Integration.WindowsFormsHost();
            hudGroupView = new ExpertHandleGroupView();

            hudGroupView.BackColor = System.Drawing.Color.FromArgb(0x33,0x33,0x33);

            host.Child = hudGroupView;
            Content = host;

            // Visibility follows two properties of the nearest StackRegionWindowControl ancestor,
            // layout-window visibility and properties mode, combined by
            // LayoutVisibilityToWpfVisibilityConverter; without such an ancestor the binding has
            // no source.
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            binding.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(StackRegionWindowControl), 1);
            binding.Path = new System.Windows.PropertyPath(StackRegionWindowControl.LayoutWindowVisibilityProperty);

            System.Windows.Data.Binding binding2 = new System.Windows.Data.Binding();
            binding2.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(StackRegionWindowControl), 1);
            binding2.Path = new System.Windows.PropertyPath(StackRegionWindowControl.PropertiesModeProperty);

            System.Windows.Data.MultiBinding mb = new System.Windows.Data.MultiBinding();
            mb.Converter = new LayoutVisibilityToWpfVisibilityConverter();
            mb.Bindings.Add(binding);
            mb.Bindings.Add(binding2);
            this.SetBinding(System.Windows.UIElement.VisibilityProperty, mb);
        }
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                if (this.Dispatcher.CheckAccess() == true)
                {
                    if (this.Properties.ContainsKey("HandleController"))
                    {
                        // The as-cast leaves the controller null if the value has another type,
                        // whereas the description below must be an XmlNode or the cast throws.
                        this.hudGroupView.Controller = this.Properties["HandleController"].Value as HandleController;
                    }

                    if (this.Properties.ContainsKey("description"))
                    { 
                        // Load runs again on every properties change that still contains a
                        // description.
                        this.hudGroupView.Load((XmlNode)this.Properties["description"].Value);
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
                }
            }
        }

        public override void Dispose()
        {
            // The host is disposed before the base control, which releases the WinForms interop
            // first.
            if (host != null)
                host.Dispose();
            base.Dispose();
        }
    }

}
