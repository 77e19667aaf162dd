/*
 * Declares a session-based WCF contract for listing video sources and starting or stopping streams
 * from them. Frames come back to the client through the IActiveFixtureVideoSink callback, and
 * IsSupported lets a caller check a source and settings pair.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IActiveFixtureVideoSink))]
	public interface IActiveFixtureVideo
	{
		/// <summary>
		/// The OperationContract sits on the getter, so each read of VideoSources is a service
		/// call.
		/// </summary>
		List<ActiveFixtureVideoSource> VideoSources { [OperationContract] [FaultContract(typeof (TitanException))] get; }

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void StartStream (string sourceId, VideoStreamSettings settings);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void StopStream (string sourceId);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanNotFoundException))]
		bool IsSupported (string sourceId, VideoStreamSettings settings);
	}

	public interface IActiveFixtureVideoSink
	{
		/// <summary>
		/// Frames arrive as ActiveFixtureSwatch values, the same type that
		/// IActiveFixture.UpdateSwatch takes.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void NewFrame(string deviceId, ActiveFixtureSwatch frame);
	}
}
