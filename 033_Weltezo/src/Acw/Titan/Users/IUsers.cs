/*
 * WCF session contract for users: create, check, read and delete users, and set their section id,
 * legend, icon and halo colour. Every call that changes a user takes an AcwTransactionToken; the
 * existence check and the reads do not.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.Show;
// ReSharper disable InconsistentNaming

namespace Weltezo.Acw.Titan.Users
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IUsers : IAcwServiceKeepAlive
    {
        /// <summary>
        /// The returned int has the same type as the userId that the other calls take.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        int CreateUser(AcwTransactionToken token, string legend);

        /// <summary>
        /// Every call, lookups included, declares only TitanException as a fault.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool DoesUserExist(int userId);

        [OperationContract, FaultContract(typeof(TitanException))]
        List<AcwUserInformation> GetUsersInformation();

        [OperationContract, FaultContract(typeof(TitanException))]
        AcwUserInformation GetUserInformation(int userId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetUserPropertySectionId(AcwTransactionToken token, int userId, string sectionId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetLegend(AcwTransactionToken token, int userId, string value);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetIconId(AcwTransactionToken token, int userId, int iconId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetHalo(AcwTransactionToken token, int userId, AcwColour halo);

        [OperationContract, FaultContract(typeof(TitanException))]
        void DeleteUser(AcwTransactionToken token, int userId);
    }
}
