namespace Weltezo.Acw.Titan
{
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// The curve library interface.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ICurveLibrary : IAcwServiceKeepAlive
    {
        #region Public Properties

        /// <summary>
        /// Gets the curves.
        /// </summary>
        List<CurveInformation> Curves
        {
            // OperationContract on the accessor exposes it as the operation get_Curves, so
            // renaming the property changes the operation clients call. Each call returns a
            // serialized copy of the list.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the curve.
        /// </summary>
        /// <param name="curveId">The curve id.</param>
        /// <returns>The curve</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanCurveNotFoundException))]
        CurveInformation GetCurve(int curveId);

        #endregion
    }
}
