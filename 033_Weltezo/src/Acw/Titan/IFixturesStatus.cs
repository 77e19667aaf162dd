namespace Weltezo.Acw.Titan
{
	using System.Linq;
	using System.ServiceModel;

	/// <summary>
	/// Callback/private interface for status information from the server to the client
	/// This is the interface it's the server wants to tell us things as opposed to the other way round.
	/// </summary>
	public interface IFixturesStatus
	{
		/// <summary>
		/// Called when an equipment list macro starts
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void MacroStarted();

		/// <summary>
		/// Called when an equipment list macro finsihes on the server
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void MacroFinished();
		
		/// <summary>
		/// Called when an equipment list has an error
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void MacroError();

		/// <summary>
		/// Called by the server when stage contamination has occured e.g. If a fixture is selected on stage but not in the programmer
		/// </summary>
		/// <param name="nFixtureId">Id of contaminated fixture</param>
		[OperationContract(IsOneWay = true)]
		void OnFixtureContamination(int nFixtureId);
	}
}
