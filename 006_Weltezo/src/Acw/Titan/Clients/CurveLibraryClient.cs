/*
 * Exposes the remote curve list and single-curve lookup by forwarding to the Channel from
 * AcwSessionClientBase<ICurveLibrary>, with nothing cached. Ping reaches the channel through a
 * cast to IAcwServiceKeepAlive.
 */
using System.ServiceModel;
using System.Collections.Generic;

namespace Weltezo.Acw.Titan.Clients
{
	[System.Diagnostics.DebuggerStepThrough()]
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class CurveLibraryClient : AcwSessionClientBase<ICurveLibrary>, ICurveLibrary, IAcwServiceKeepAlive
	{
		/// <summary>
		/// Only records the binding and endpoint on the base-class properties.
		/// </summary>
		public CurveLibraryClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
		{
			ChannelBinding = binding;
			Endpoint = endpoint;
		}

		public CurveLibraryClient() : base()
		{
		}

		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.CurveInformation> Curves {
			get { return Channel.Curves; }
		}
		public virtual Weltezo.Acw.Titan.CurveInformation GetCurve(int curveId)
		{
			return Channel.GetCurve(curveId);
		}
		/// <summary>
		/// The cast throws InvalidCastException if the channel does not implement
		/// IAcwServiceKeepAlive.
		/// </summary>
		public virtual bool Ping()
		{
			return ((IAcwServiceKeepAlive)(Channel)).Ping();
		}
	}
}
