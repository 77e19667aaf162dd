using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using System;

namespace Weltezo.Titan.Controllers.Session
{
	/// <summary>
	/// Disposable, so a connection can be used in a using block. It also receives the hub
	/// notification callbacks from ITitanHubClientNotifyEvents.
	/// </summary>
	public interface ISessionConnection: ITitanSession, IDisposable, ITitanHubClientNotifyEvents
	{
		bool TestConnection();

		void Disconnect();

		void FullConnect();
	}


	public interface ISessionInfo
	{
		/// <summary>
		/// Gets the ID of the session.
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Gets if the session can be contacted.
		/// </summary>
		bool IsContactable { get; }

		/// <summary>
		/// Gets if the main hub is connected.
		/// </summary>
		bool IsHubConnected { get; }

		/// <summary>
		/// Gets the information regarding the remote Titan server.
		/// </summary>
		AcwTitanNetServerInformation ServerInfo { get; }

		/// <summary>
		/// Gets the current state of the session.
		/// </summary>
		TitanEngineController.StartupStates State { get; }

		/// <summary>
		/// Event posted when the session's state changes.
		/// </summary>
		event EventHandler StatusChanged;
	}


	/// <summary>
	/// Extends the read-only ISessionInfo with settable identity (section, client, user, role) and
	/// with client and token factories.
	/// </summary>
	public interface ITitanSession: ISessionInfo
	{
		string SectionName { get; set; }

		Version SectionVersion { get; set; }

		AcwClientId ClientId { get; set; }

		int CurrentUserId { get; set; }

		AcwShowSectionRoles Role { get; set; }

		ITitanHub TitanHub { get; }

		bool IsConnected { get; }

		event EventHandler Connected;

		event EventHandler Disconnected;

		/// <summary>
		/// Both type parameters must be reference types. The subscribe and unsubscribe actions are
		/// supplied separately, one to attach the contract's events and one to detach them.
		/// </summary>
		TitanClientAdaptor<TContract, TCallbackEvents> GetClient<TContract, TCallbackEvents>(Action<TContract> subscribeEventsAction, Action<TContract> unsubscribeEventsAction)
			where TContract : class
			where TCallbackEvents : class;

		/// <summary>
		/// Shorter form that fixes the callback type to INullInterface and takes no subscribe or
		/// unsubscribe actions.
		/// </summary>
		TitanClientAdaptor<TContract, INullInterface> GetClient<TContract>()
			where TContract : class;

		/// <summary>
		/// Optional defaults are compiled into each call site, so changing a default here only
		/// takes effect in callers after they are rebuilt.
		/// </summary>
		AcwTransactionToken CreateScriptToken(string description = null, bool system = false);

		AcwTransactionToken CreateProgrammerToken(string description = null);

		AcwTransactionToken CreateToken(string description = null);

		AcwTransactionToken CreatePropertyEditToken(int titanId, string propertyId, string description = null);

		void ClearPropertyEditScriptToken();

		DateTime GetServerTime();

		DateTime ConvertLocalTimeToServerTime(DateTime panelTimeStamp);

		TimeSpan ServerTimeOffset { get; set; }
	}
}
