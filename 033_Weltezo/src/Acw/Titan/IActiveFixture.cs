/*
 * Declares WCF service contracts for registering devices, attaching fixtures to them and pushing
 * fixture personality, location and swatch data. Because the contract requires sessions, each
 * client works over one session, and the service reaches back on that same channel through the
 * IActiveFixtureUpdate callback to ask for swatches. Every operation declares TitanException as a
 * fault, and every one except NewDevice and DoesDeviceExist also declares
 * TitanDeviceNotFoundException. UpdateSwatch is the only operation that takes a transaction token.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IActiveFixtureUpdate))]
	public interface IActiveFixture
	{
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void NewDevice(ActiveFixtureDeviceInformation device);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanDeviceNotFoundException))]
		void RemoveDevice(string deviceId);

		/// <summary>
		/// Unlike the other id-based operations it lists no not-found fault; the bool answers
		/// whether the device exists.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool DoesDeviceExist(string deviceId);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanDeviceNotFoundException))]
		IList<string> GetDeviceFixtures(string deviceId);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanDeviceNotFoundException))]
		void ClearDeviceFixtures(string deviceId);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanDeviceNotFoundException))]
		void RemoveFixture(string fixtureId);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanDeviceNotFoundException))]
		void NewDeviceFixture(ActiveFixtureInformation fixture);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanDeviceNotFoundException))]
		void UpdateFixturePersonality(string fixtureId, string personality, string selectMode);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanDeviceNotFoundException))]
		void UpdateFixturePersonalityLink(string fixtureId, string manufacturer, string model, string mode);

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanDeviceNotFoundException))]
		void UpdateFixtureLocation(string fixtureId, PhysicalFixtureInformation location);

		/// <summary>
		/// ServiceKnownType registers ActiveFixtureSwatchId with the serializer for this operation,
		/// so instances of it can appear inside the swatch data.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanDeviceNotFoundException))]
		[ServiceKnownType(typeof(ActiveFixtureSwatchId))]
		void UpdateSwatch(AcwTransactionToken token, ActiveFixtureSwatch swatch);
	}

	/// <summary>
	/// Callback side of IActiveFixture: the service calls RequestSwatches on the client, passing a
	/// device id and the list of swatch URIs it wants.
	/// </summary>
	public interface IActiveFixtureUpdate
	{
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RequestSwatches(string deviceId, List<Uri> swatchIds);
	}
}
