using System.Collections.Generic;
using System.Xml;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Holds the attribute masks (record, update, release, align, include...) by id. Editors
    /// register the masks they use here and read a mask's attributes by id; the masks are saved
    /// and loaded with the show and reset with it.
    /// </summary>
    public class MaskController : Controller
    {
        private readonly Dictionary<string, IpcgbesMask> masks = new Dictionary<string, IpcgbesMask>();

        /// <summary>
        /// The front ends create this controller after the distributed properties controller and
        /// hand that in; the masks themselves hold no distributed property.
        /// </summary>
        public MaskController(DistributedPropertiesController distributedProperties)
        {
        }

        public override string XmlNodeName
        {
            get { return "attributeMasks"; }
        }

        /// <summary>
        /// Each mask registers its own menu provider (Attribute.Mask.*) when it is made.
        /// </summary>
        public override void RegisterInterfaces()
        {
        }

        /// <summary>
        /// Creates the mask with this id, or returns the one already registered under it.
        /// </summary>
        public IpcgbesMask RegisterMask(string maskId, IpcgbesMask.MaskSelectionModes selectionMode)
        {
            return RegisterDistributedMask(maskId, selectionMode, false);
        }

        /// <summary>
        /// As RegisterMask; a mask made with excludeOnReset clears every attribute on reset
        /// instead of including them all.
        /// </summary>
        public IpcgbesMask RegisterDistributedMask(string maskId, IpcgbesMask.MaskSelectionModes selectionMode, bool excludeOnReset)
        {
            IpcgbesMask mask;
            if (!masks.TryGetValue(maskId, out mask))
            {
                mask = new IpcgbesMask(maskId, selectionMode, excludeOnReset);
                masks.Add(maskId, mask);
            }

            return mask;
        }

        /// <summary>
        /// The attributes the mask with this id includes. The id must have been registered.
        /// </summary>
        public AcwRecordMask GetAcwAttributeMask(string maskId)
        {
            return masks[maskId].AcwAttributeMask;
        }

        public override void Reset()
        {
            base.Reset();
            foreach (IpcgbesMask mask in masks.Values)
            {
                mask.Reset();
            }
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);
            foreach (IpcgbesMask mask in masks.Values)
            {
                mask.Save(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Each saved mask is loaded into the registered mask with its id; a saved mask whose id
        /// is not registered is skipped.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;
            foreach (XmlNode maskNode in node.SelectNodes(IpcgbesMask.XmlName))
            {
                IpcgbesMask mask;
                XmlAttribute id = maskNode.Attributes["id"];
                if (id != null && masks.TryGetValue(id.Value, out mask))
                {
                    mask.Load(maskNode);
                }
            }
        }

        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (IpcgbesMask mask in masks.Values)
                {
                    mask.Dispose();
                }

                masks.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
