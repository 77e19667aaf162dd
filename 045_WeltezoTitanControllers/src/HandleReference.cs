/*
 * Names a group, page and index position without acting as a real handle: it cannot be claimed or
 * saved, reports no info and ignores info client registration. Constructors take the position from
 * plain values, a group or an existing handle, and one recalculates the page for handles stored in
 * an interlaced group.
 */
using System;
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
	public class HandleReference : Handle
	{
		public new const string XmlNodeName = "handleReference";

		public HandleReference()
		{
		}

		public HandleReference( string group, int page, int index ) : base( group, page, index )
		{
		}

		public HandleReference( string group, int page, int index, AcwHandleDimensions dimension ) : base( group, page, index, dimension )
		{
		}

		public HandleReference( HandleGroup group, int index ) : base( group, index )
		{
		}

		public HandleReference( Handle source ) : base( source.Group, source.Page, source.Index )
		{
		}

		public HandleReference( Handle source, HandleController controller ) : base( source.GroupName, source.Page, source.Index )
		{
			// A GroupName different from Group marks a handle held in an interlace group, so the
			// page taken from the source is replaced by its page index within the group named
			// GroupName.
			if ( source.GroupName != source.Group )
			{
				// Handle is stored in interlace group.
				if ( controller == null )
				{
					throw new ArgumentNullException( "controller", "Handle controller must be specified to retrieve the handle reference of an interlaced group." );
				}

				HandleGroup group = source.Controller.Group( source.GroupName );
				this.Page = group.GetHandlePageIndex( source );
			}
		}

		/// <summary>
		/// Throw an exception if a reference is claimed.
		/// </summary>
		public override bool Claimed
		{
			get
			{
				return base.Claimed;
			}
			internal set
			{
				// Setting false passes through quietly; setting true stores the value on the base
				// before throwing.
				base.Claimed = value;
				if ( value )
				{
					throw new InvalidOperationException( "You cannot claim a HandleReference" );
				}
			}
		}

		public override StateInfo Info => null;

		public override void RegisterInfoClient( object client )
		{
		}

		public override void DeRegisterInfoClient( object client )
		{
		}

		/// <summary>
		/// Throw an exception if an attempt is made to save a reference.
		/// </summary>
		public override void Save( XmlWriter writer )
		{
			throw new InvalidOperationException( "You cannot save a HandleReference" );
		}

		public override string VirtualXmlNodeName => HandleReference.XmlNodeName;

		public static HandleReference operator ++( HandleReference targetHandle )
		{
			// Changes this same instance and returns it, so every holder of the reference sees the
			// new index; the page is not adjusted.
			targetHandle.Index++;
			return targetHandle;
		}
	}
}
