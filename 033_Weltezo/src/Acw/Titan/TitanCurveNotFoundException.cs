/*
 * Titan exception for a missing curve that carries the curve id as a data-contract member, so the
 * id survives serialization.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TitanCurveNotFoundException : TitanException
    {
        int curveId;

        /// <summary>
        /// Leaves CurveId at 0.
        /// </summary>
        public TitanCurveNotFoundException()
        {
        }

        public TitanCurveNotFoundException(string message, int curveId)
            : base(message)
        {
            CurveId = curveId;
        }

        /// <summary>
        /// The curve ID that could not be found
        /// </summary>
        [DataMember]
        public int CurveId
        {
            get { return curveId; }
            set { curveId = value; }
        }
    }
}
