using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.WebAPI;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Handles
{


    /// <summary>
    /// Information is a List&lt;object&gt;, so DataContractSerializer can only write items whose
    /// runtime type is listed here. A new information type put into that list needs a matching
    /// KnownType, or serialization fails.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PlaybackInformation))]
    [KnownType(typeof(PlaybackCueListInformation))]
    [KnownType(typeof(PlaybackChaseInformation))]
    [KnownType(typeof(LivePlaybackInformation))]
    [KnownType(typeof(LiveCueListInformation))]
    [KnownType(typeof(LiveChaseInformation))]
    public class AcwHandleExtended : AcwHandle
    {
        /// <summary>
        /// Starts empty so links can be added without a null check. It has no Name, so it
        /// serializes as "Links" while the other members use camelCase names.
        /// </summary>
        [DataMember]
        public List<Uri> Links { get; set; } = new List<Uri>();

        /// <summary>
        /// Only the base handle data is copied. The extended members keep their defaults (null,
        /// false) until they are set.
        /// </summary>
        public AcwHandleExtended(AcwHandle handle) : base(handle)
        {
        }

        /// <summary>
        /// Passes everything to the base handle. The extended members start at their defaults here
        /// too.
        /// </summary>
        public AcwHandleExtended(AcwHandleLocation location, AcwHandleDimensions dimensions, string type, int id, IDictionary<string, string> properties) : base(location, dimensions, type, id, properties)
        {
        }

        /// <summary>
        /// The Web API's view of a console handle: its Titan handle data, legend, notes, halo and
        /// state, a link to its graphic and to its fixture or playback, and with verbose the
        /// playback information.
        /// </summary>
        public static AcwHandleExtended FromAcwHandle(Handle handle, bool verbose = false)
        {
            var titanId = (handle as ITitanItemHandle)?.TitanId ?? 0;
            var webLink = new WebLinkHelper();
            var extended = new AcwHandleExtended(new AcwHandleLocation(handle.Group, handle.Page, handle.Index), handle.Dimensions, handle.VirtualXmlNodeName, titanId, handle.GetAllProperties())
            {
                UserNumber = handle.UserNumber,
                Legend = handle.Legend,
                Notes = handle.Notes,
                Icon = webLink.CreateLinkFromTitanId("graphic", handle.IconId),
                Halo = handle.GetHaloColour(HandleHaloView.Auto)?.ToString(),
                Active = handle.Active,
                Selected = handle.Selected,
            };

            if (handle is PlaybackHandle)
            {
                extended.Links.Add(webLink.CreateLinkFromTitanId("playback", titanId));
            }
            else if (handle is FixtureHandle)
            {
                extended.Links.Add(webLink.CreateLinkFromTitanId("fixture", titanId));
            }

            if (verbose && handle.Info is PlaybackStateInfo playback)
            {
                extended.Information = new List<object> { playback.PlaybackInfo, playback.LivePlaybackInfo };
            }

            return extended;
        }

        //
        // Summary:
        //     Gets or sets the user number.
        //
        // Value:
        //     The user number.
        [DataMember(Name = "userNumber")]
        public AcwUserNumber UserNumber { get; set; }

        //
        // Summary:
        //     Gets or sets the legend.
        //
        // Value:
        //     The display legend.
        [DataMember(Name = "legend")]
        public string Legend { get; set; }

        //
        // Summary:
        //     Gets or sets the notes, this is generally a comment about the playback entity
        //     so its not lost in the show.
        //
        // Value:
        //     The notes.
        [DataMember(Name = "notes")]
        public string Notes { get; set; }

        //
        // Summary:
        //     Gets or sets the default icon, this is a popular icon assigned to the playback
        //     entity.
        //
        // Value:
        //     The icon.
        [DataMember(Name = "icon")]
        public Uri Icon { get; set; }

        //
        // Summary:
        //     Gets or sets the halo text, this is a short comment assigned manually to the
        //     playback entity to brief someone of the content.
        //
        // Value:
        //     The halo.
        [DataMember(Name = "halo")]
        public string Halo { get; set; }

        //
        // Summary:
        //     Gets or sets a value indicating whether this instance is active in the UI.
        //
        // Value:
        //     true if active; otherwise, false.
        [DataMember(Name = "active")]
        public bool Active { get; set; }

        // Summary:
        //     Set of information that can be packaged dependening on playback type
        [DataMember(Name = "information")]
        public List<object> Information { get; set; }

        //
        // Summary:
        //     Gets or sets a value indicating whether this <see cref="T:Weltezo.Acw.Titan.Handles.AcwHandle"/>
        //     is selected.
        //
        // Value:
        //     <c>true</c> if selected; otherwise, <c>false</c>.
        [DataMember(Name = "selected")]
        public bool Selected { get; set; }
    }
}
