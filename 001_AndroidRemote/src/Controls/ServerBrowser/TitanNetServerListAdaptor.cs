/*
 * Binds session entries to rows of the server list, showing each server's legend, a trimmed
 * endpoint address and a hardware icon. GetView reuses or inflates a row and casts the session's
 * ServerInfo to AcwTitanNetDeviceInformation. It picks the icon by trying each identifier from the
 * hardware list in turn until one maps to a drawable.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Menus;
using Weltezo.Acw.Titan;

namespace AndroidRemote.Controls.ServerBrowser
{
    class TitanNetServerListAdaptor : ArrayAdapter<ISessionInfo>
    {
        public TitanNetServerListAdaptor(Context context, int viewResourceId,
            IList<ISessionInfo> items) : base(context, viewResourceId, items)
        { }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View v = convertView;
            // Only inflates a new row when Android has no recycled view to reuse. A recycled row
            // keeps its old contents unless the session below is non-null.
            if (v == null)
            {
                LayoutInflater vi;
                vi = Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                v = vi.Inflate(Resource.Layout.titanNetSessionListFooter, null);
            }

            ISessionInfo session = GetItem(position);

            if (session != null)
            {
                TextView topText = v.FindViewById<TextView>(Resource.Id.header);
                TextView bottomText = v.FindViewById<TextView>(Resource.Id.footer);
                ImageView hwImage = v.FindViewById<ImageView>(Resource.Id.icon);

                topText.Text = ((AcwTitanNetDeviceInformation)session.ServerInfo).Legend;
              
                bottomText.Text = ((AcwTitanNetDeviceInformation)session.ServerInfo).EndPointAddress.Replace(@"net.tcp://", string.Empty).Replace("/Titan/", string.Empty);
                hwImage.SetImageResource(this.FindBestHardwareImage(((AcwTitanNetDeviceInformation)session.ServerInfo).HardwareIdentifier));
            }

            return v;
        }

        /// <summary>
        /// Returns the image of the first identifier, in list order, that has a known image. Falls
        /// back to the unknown-hardware drawable when the list is null, empty or has no match. For
        /// a list whose entries are Arena then Quartz it returns the arena image.
        /// </summary>
        private int FindBestHardwareImage(string idList)
        {
            if (!string.IsNullOrEmpty(idList))
            {
                var identifiers = ActionParameter.SplitStringList(idList, false);

                foreach (var identifier in identifiers)
                {
                    var resourceId = this.FindHardwareImage(identifier);

                    if (resourceId.HasValue)
                    {
                        return resourceId.Value;
                    }
                }
            }

            return Resource.Drawable.tn_unknown;
        }

        /// <summary>
        /// Exact, case-sensitive match on the identifier text. Null means no image, so the caller
        /// moves on to the next identifier.
        /// </summary>
        private int? FindHardwareImage(string identifier)
        {
            switch (identifier)
            {
                case "Pearl Expert Titan":
                    return Resource.Drawable.tn_pearl;

                case "Tiger Touch Titan":
                    return Resource.Drawable.tn_tiger;

                case "Titan Mobile":
                    return Resource.Drawable.tn_mobile;

                case "Sapphire Titan":
                    return Resource.Drawable.tn_sapphire;

                case "Quartz":
                    return Resource.Drawable.tn_quartz;

                case "Tiger Touch II":
                    return Resource.Drawable.tn_tiger2;

                case "Arena":
                    return Resource.Drawable.tn_arena;

                default:
                    return null;
            }
        }
    }
}
