/*
 * Base for a key-bound trigger that asks its adaptor for level data and passes it to its action as
 * four named parameters. Adaptor and action types are looked up in process-wide registries by type
 * id, so they must be registered before any Load or Clone. Save and Load use a fixed layout: key
 * attribute, action element, adaptor element, then subclass data. Clone reuses that layout to copy
 * a trigger through an in-memory XML document.
 */
namespace Weltezo.Menus.Triggers
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.XPath;

    public abstract class Trigger
    {
        public static TriggerComparer DefaultComparer = new TriggerComparer();

        /// <summary>
        /// Shared by every trigger; Dictionary.Add throws when the same type id is registered
        /// twice.
        /// </summary>
        private static Dictionary<string, Type> Adaptors = new Dictionary<string, Type>();
        private static Dictionary<string, ITriggerActionFactory> Actions = new Dictionary<string, ITriggerActionFactory>();

        public static void RegisterAdaptorType(ITriggerStimulusAdaptor instance)
        {
            // Only the runtime type is kept, and Load builds a fresh instance through its
            // parameterless constructor for each saved adaptor.
            Adaptors.Add(instance.TypeId, instance.GetType());
        }

        public static void RegisterActionType(string typeId, ITriggerActionFactory factory)
        {
            Actions.Add(typeId, factory);
        }

        public string Key
        {
            get;
            set;
        }

        public ITriggerAction Action
        {
            get;
            set;
        }

        public ITriggerStimulusAdaptor Adaptor
        {
            get;
            set;
        }

        public virtual void Fire(Stimulus stimulus)
        {
            Action.Run(GetParameters(GetTriggerData(stimulus)));
        }

        public virtual void Arm()
        {
            Adaptor.Arm(Key, Action);
        }

        public virtual void Disarm()
        {
            Adaptor.Disarm(Key);
        }

        public virtual TriggerEventArgs GetTriggerData(Stimulus stimulus)
        {
            return Adaptor.GetData(stimulus);
        }

        /// <summary>
        /// Actions receive level, oldLevel, rawLevel and the whole event data under these names, in
        /// this order.
        /// </summary>
        protected ActionParameter[] GetParameters(TriggerEventArgs data)
        {
            return new ActionParameter[]
                        {
                            new ActionParameter("level", data.Level),
                            new ActionParameter("oldLevel", data.OldLevel),
                            new ActionParameter("rawLevel", data.RawLevel),
                            new ActionParameter("triggerEventArgs", data)
                        };
        }

        /// <summary>
        /// Action may be null and is then left out, but Adaptor must be set because its TypeId is
        /// written.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(VirtualXmlNodeName);
            writer.WriteAttributeString("key", Key);

            SaveAction(writer, Action, "action");

            writer.WriteStartElement("adaptor");
            writer.WriteAttributeString("type", Adaptor.TypeId);
            Adaptor.Save(writer);
            writer.WriteEndElement();

            SaveExtensionData(writer);

            writer.WriteEndElement();
        }

        protected static void SaveAction(XmlWriter writer, ITriggerAction action, string nodeName)
        {
            if (action != null)
            {
                writer.WriteStartElement(nodeName);
                writer.WriteAttributeString("type", action.TypeId);
                action.Save(writer);
                writer.WriteEndElement();
            }
        }

        public abstract string VirtualXmlNodeName
        {
            get;
        }

        protected virtual void SaveExtensionData(XmlWriter writer)
        {
        }

        public void Load(XPathNavigator node)
        {
            XPathNavigator attributeNode = node.SelectSingleNode("@key");
            if (attributeNode != null)
            {
                Key = attributeNode.Value;
            }

            Action = LoadAction(node.SelectSingleNode("action"));

            // load the adaptor
            XPathNavigator adaptorNode = node.SelectSingleNode("adaptor");
            if (adaptorNode != null)
            {
                attributeNode = adaptorNode.SelectSingleNode("@type");
                // When the type attribute is missing or unregistered, Adaptor keeps whatever value
                // it had before.
                if ((attributeNode != null) && Adaptors.TryGetValue(attributeNode.Value, out Type adaptorType))
                {
                    var instance = Activator.CreateInstance(adaptorType) as ITriggerStimulusAdaptor;
                    instance.Load(adaptorNode);

                    Adaptor = instance;
                }
            }

            // Subclass data is read last, after the key, action and adaptor are in place.
            LoadExtensionData(node);
        }

        /// <summary>
        /// Returns null when the node, its type attribute, or a factory registered for that type is
        /// missing.
        /// </summary>
        protected static ITriggerAction LoadAction(XPathNavigator actionNode)
        {
            ITriggerAction action = null;
            if (actionNode != null)
            {
                XPathNavigator typeNode = actionNode.SelectSingleNode("@type");
                if ((typeNode != null) && Actions.TryGetValue(typeNode.Value, out var factory))
                {
                    action = factory.CreateInstance(actionNode);
                }
            }

            return action;
        }

        protected virtual void LoadExtensionData(XPathNavigator node)
        {
        }

        /// <summary>
        /// The copy has the same runtime type, built through its parameterless constructor, and
        /// gets its action and adaptor rebuilt from the saved XML.
        /// </summary>
        public virtual Trigger Clone()
        {
            var clone = Activator.CreateInstance(GetType()) as Trigger;
            using (var memoryStream = new System.IO.MemoryStream())
            {
                var writerSettings = new XmlWriterSettings { Indent = true };
                var writer = XmlWriter.Create(memoryStream, writerSettings);
                Save(writer);
                // Closing the writer flushes it before the stream is rewound and read back.
                writer.Close();
                memoryStream.Position = 0;
                var clonedoc = new XPathDocument(memoryStream);
                var node = clonedoc.CreateNavigator();
                // The navigator starts at the document root, so this moves it onto the trigger
                // element that Load expects.
                node.MoveToFirstChild();
                clone.Load(node);
            }

            return clone;
        }

        public class TriggerComparer :
            IComparer<Trigger>
        {
            /// <summary>
            /// Orders by Key with string.CompareTo, which is culture-sensitive.
            /// </summary>
            public int Compare(Trigger x, Trigger y)
            {
                return x.Key.CompareTo(y.Key);
            }
        }
    }
}
