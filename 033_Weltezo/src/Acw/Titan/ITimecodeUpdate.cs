using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	///		Defines the interface to receive timecode updates.
	/// </summary>
	public interface ITimecodeUpdate
	{
		/// <summary>
		///		Timecode time has changed.
		/// </summary>
		[OperationContract(IsOneWay=true)]
		void TimerChanged(TimecodeTime newTime);
	}
}
