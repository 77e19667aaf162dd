/*
 * Defines a session-bound WCF service for show users: creating and deleting them, checking
 * existence, reading their information and setting legend, icon, halo colour and property section.
 * Operations that change users take an AcwTransactionToken, while the three reads take none. Every
 * operation can fault with TitanException.
 */
namespace Weltezo.Acw.Titan.Users
{
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IUsers : IAcwServiceKeepAlive
    {
        /// <summary>
        /// Returns an int, the same type the other operations take as userId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int CreateUser(AcwTransactionToken token, string legend);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool DoesUserExist(int userId);

        /// <summary>
        /// Returns all users in one List, whereas GetUserInformation returns a single user by id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AcwUserInformation> GetUsersInformation();

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwUserInformation GetUserInformation(int userId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetUserPropertySectionId(AcwTransactionToken token, int userId, string sectionId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetLegend(AcwTransactionToken token, int userId, string value);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetIconId(AcwTransactionToken token, int userId, int iconId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetHalo(AcwTransactionToken token, int userId, AcwColour halo);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteUser(AcwTransactionToken token, int userId);
    }
}
