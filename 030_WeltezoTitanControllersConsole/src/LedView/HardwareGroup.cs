/*
 * Base class for a hardware group read from an XML node. It checks the element name, requires id,
 * hardwareClass and hardwareGroup attributes, and builds one input socket per inputs/socket child
 * through the subclass's CreateSocket. Sockets are stored by id and fetched with GetSocket. Output
 * mergers are created lazily per output index by CreateMerger and cached, so each index shares one
 * merger. The nested InputSocket parses its own id and integer priority, and subclasses use it to
 * hand out a per-index HardwareOutputConnection.
 */
using System.Collections.Generic;
using System.Xml;

namespace Weltezo.Titan.Controllers.Console.LedView
{
    /// <summary>
    /// Handles the parsing of a hardware group in the xml file.
    /// Also contains a map of internal renderers that the hardware group uses to assemble from
    /// the list of input sockets.
    /// </summary>
    public abstract class HardwareGroup
    {
        private string id;
        private string itemClass;
        private string itemGroup;

        private PanelItemDecoder panelItemDecoder;

        /// <summary>
        /// Keyed by socket id and filled only while loading XML, so a group built with the
        /// parameterless constructor has no sockets.
        /// </summary>
        private Dictionary<string, InputSocket> sockets = new Dictionary<string, InputSocket>();

        /// <summary>
        /// Cache of mergers keyed by output index, filled on demand by GetMerge.
        /// </summary>
        private Dictionary<int, HardwareOutputConnectionMerger> outputMergers = new Dictionary<int, HardwareOutputConnectionMerger>();

        public HardwareGroup()
        {
        }

        /// <summary>
        /// LoadXml runs inside this base constructor and calls the abstract XmlNodeName and
        /// CreateSocket. A subclass's overrides therefore execute before the subclass constructor
        /// body has run, and must not rely on state that body sets.
        /// </summary>
        public HardwareGroup(XmlNode node)
        {
            LoadXml(node);
        }

        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public string ItemClass
        {
            get { return this.itemClass; }
            set { this.itemClass = value; }
        }

        public string ItemGroup
        {
            get { return this.itemGroup; }
            set { this.itemGroup = value; }
        }

        /// <summary>
        /// Panel is never read from the XML; it stays null until it is assigned.
        /// </summary>
        public PanelItemDecoder Panel
        {
            get { return panelItemDecoder; }
            set { panelItemDecoder = value; }
        }

        public InputSocket GetSocket(string name)
        {
            InputSocket result = null;

            // TryGetValue leaves result null when the name is not a socket id, so an unknown name
            // returns null rather than throwing.
            this.sockets.TryGetValue(name, out result);
            
            return result;
        }

        private void LoadXml(XmlNode node)
        {
            // The element name must equal the subclass's XmlNodeName, so each group subclass
            // accepts only its own element type.
            if (node.Name != this.XmlNodeName)
            {
                throw new ObvolinExpertPanelException("Attempt to load a " + XmlNodeName + " node from a " + node.Name + " node");
            }

            // Attributes are read in the order id, hardwareClass, hardwareGroup, and the first one
            // missing throws. The id is stored first so that later error messages can name the
            // group.
            XmlNode idAttribute = node.SelectSingleNode("@id");

            if (idAttribute == null)
            {
                throw new ObvolinExpertPanelException("Attempt to define an hardware group without an id");
            }

            this.Id = idAttribute.Value;


            idAttribute = node.SelectSingleNode("@hardwareClass");

            if (idAttribute == null)
            {
                throw new ObvolinExpertPanelException("Attempt to define a hardware group " + this.Id + " without a hardwareClass");
            }

            this.ItemClass = idAttribute.Value;


            idAttribute = node.SelectSingleNode("@hardwareGroup");

            if (idAttribute == null)
            {
                throw new ObvolinExpertPanelException("Attempt to define a hardware group " + this.Id + " without a hardwareGroup");
            }

            this.ItemGroup = idAttribute.Value;


            foreach (XmlNode socketNode in node.SelectNodes("inputs/socket"))
            {
                InputSocket socket = CreateSocket(this, socketNode);

                // Dictionary.Add throws an ArgumentException if two sockets in the same group
                // share an id.
                this.sockets.Add(socket.Id, socket);
            }
        }

        protected Dictionary<int, HardwareOutputConnectionMerger> OutputMergers
        {
            get { return outputMergers; }
            set { outputMergers = value; }
        }

        public HardwareOutputConnectionMerger GetMerge(int index)
        {
            HardwareOutputConnectionMerger merger;

            // The first request for an index creates the merger and later requests return the same
            // instance, so GetMerge(2) called twice yields one object.
            if(!OutputMergers.TryGetValue(index, out merger))
            {
                merger = CreateMerger(index);
                OutputMergers[index] = merger;
            }

            return merger;
        }

        public abstract string XmlNodeName { get; }

        protected abstract InputSocket CreateSocket(HardwareGroup parent, XmlNode xml);

        protected abstract HardwareOutputConnectionMerger CreateMerger(int index);

        /// <summary>
        /// Abstract input socket for an hardware group.
        /// </summary>
        public abstract class InputSocket
        {
            public const string XmlNodeName = "socket";

            private HardwareGroup parentGroup;

            private string id;

            private int priority;

            public InputSocket(HardwareGroup parentGroup)
            {
                this.ParentGroup = parentGroup;
            }

            public InputSocket(HardwareGroup parentGroup, XmlNode node)
                : this(parentGroup)
            {
                LoadXml(node);
            }

            public HardwareGroup ParentGroup
            {
                get { return parentGroup; }
                set { parentGroup = value; }
            }

            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            public int Priority
            {
                get { return this.priority; }
                set { this.priority = value; }
            }

            public void LoadXml(XmlNode node)
            {
                // Compared against the fixed name "socket", which matches the inputs/socket path
                // the group selects.
                if (node.Name != InputSocket.XmlNodeName)
                {
                    throw new ObvolinExpertPanelException("Attempt to load a socket node from a " + node.Name + " node");
                }

                XmlNode idAttribute = node.SelectSingleNode("@id");

                if (idAttribute == null)
                {
                    throw new ObvolinExpertPanelException("Attempt to define an input socket without an id");
                }

                this.Id = idAttribute.Value;


                idAttribute = node.SelectSingleNode("@priority");

                if (idAttribute == null)
                {
                    throw new ObvolinExpertPanelException("Attempt to define an input socket without a priority");
                }

                int result;

                // Priority must be an integer: "10" becomes 10, while a missing attribute or text
                // such as "high" throws. The id has already been stored, so the message can name
                // the socket.
                if (!int.TryParse(idAttribute.Value, out result))
                {
                    throw new ObvolinExpertPanelException("Failed to parse input socket " + this.Id + " priority vale " + idAttribute.Value);
                }

                this.Priority = result;
            }

            /// <summary>
            /// Create and return a HardwareOutputConnection for this exact index that conatins a reference to
            /// the relevant HardwareOutputConnectionOutput and the relevant HardwarePanelOutputSocket. This is
            /// used to simplify the hardware renderer implementation while still allowing connections to outputs
            /// and sockets to be in one place only.
            /// </summary>
            /// <param name="index"></param>
            /// <returns></returns>
            public abstract HardwareOutputConnection GetRenderer(int index);
        }
    }
}
