/*
 * Fader form of a hardware group. It is read from and written to the faderGroup XML node, creates
 * a FaderOutputConnectionMerger per output index and creates FaderInputSocket objects for its
 * inputs. Each socket's connection for an index is bound to the group's merger for that index, so
 * every socket feeding an index shares one merger.
 */
using System;
using System.Xml;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Console.LedView;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
	public class FaderHardwareGroup : HardwareGroup
	{
		public new const string NodeName = "faderGroup";

		public FaderHardwareGroup()
		{

		}

		public FaderHardwareGroup(XmlNode node)
			: base(node)
		{

		}
		public override string XmlNodeName { get { return NodeName;  } }

		protected override HardwareOutputConnectionMerger CreateMerger(int index)
		{
			return new FaderOutputConnectionMerger(Panel, ItemClass, ItemGroup, index);
		}

		protected override InputSocket CreateSocket(HardwareGroup parent, XmlNode xml)
		{
			return new FaderInputSocket(parent, xml);
		}

		public class FaderInputSocket : InputSocket
		{
			public FaderInputSocket(HardwareGroup parentGroup)
				: base(parentGroup)
			{

			}

			public FaderInputSocket(HardwareGroup parentGroup, XmlNode node)
				: base(parentGroup, node)
			{

			}

			public override HardwareOutputConnection GetRenderer(int index)
			{
				return new FaderOutputConnection(ParentGroup.GetMerge(index), this);
			}
		}
	}
}
