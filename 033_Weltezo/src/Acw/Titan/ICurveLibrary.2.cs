using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Provides read-only access to the library of pre-loaded curves
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ICurveLibrary : IAcwServiceKeepAlive
    {
        /// <summary>
        /// returns the collection of pre-loaded curves
        /// </summary>
        List<CurveInformation> Curves
        {
            // The getter carries the contract attributes because WCF exposes a property only
            // through its accessor; the whole list is returned in one call, so the client gets a
            // snapshot that later changes on the server do not update.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// retrieves a curve by its ID
        /// </summary>
        /// <param name="curveId">Id of a valid curve</param>
        /// <returns>CurveInformation describing the requested curve</returns>
        [FaultContract(typeof(TitanCurveNotFoundException))]
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        CurveInformation GetCurve(int curveId);
    }

}
