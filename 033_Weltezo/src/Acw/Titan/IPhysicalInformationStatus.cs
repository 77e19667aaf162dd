namespace Weltezo.Acw.Titan
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Interface for notifications about the state of the physical stage world
    /// </summary>
    public interface IPhysicalInformationStatus
    {
		/// <summary>
		/// Called when a physical information piece is updated
		/// </summary>
		/// <param name="elementId">Titan Id of element</param>
		/// <param name="elementType">Type of element</param>
		/// <param name="changeType">Reason why it has changed</param>
		/// <param name="clientId">Client that made the change</param>
        [OperationContract(IsOneWay = true)]
        void PhysicalInformationUpdated(int elementId, string elementType, PhysicalInformationChangeType changeType, AcwClientId clientId);
    }
}
