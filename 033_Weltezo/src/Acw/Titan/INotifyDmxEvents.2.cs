namespace Weltezo.Acw.Titan
{
	using System.ServiceModel;

	using Weltezo.Acw.Events;

	/// <summary>
	/// Status message interface for narrowcast DMX events
	/// </summary>
	public interface INotifyDmxEvents : IAcwEventNotify<DmxEvents>
	{
		/// <summary>
		/// Called when DMX lines change
		/// </summary>
		/// <param name="lines">Changed lines</param>
		[OperationContract(IsOneWay = true)]
		void OnLineChanged(AcwEventDataCollection<AcwDmxLineData> lines);
	}
}
