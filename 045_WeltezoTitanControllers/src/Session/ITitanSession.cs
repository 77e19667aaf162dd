using System;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;

namespace Weltezo.Titan.Controllers.Session
{
    public interface ITitanSession : ISessionInfo
    {
        /// <summary>
        /// The logged-in user's section name
        /// </summary>
        string SectionName { get; set; }

        /// <summary>
        /// The version of the segment of Titan that is available to this session
        /// </summary>
        Version SectionVersion { get; set; }

        /// <summary>
        /// The unique client ID of this particular session
        /// </summary>
        AcwClientId ClientId { get; set; }

        /// <summary>
        /// The current user's identifier 
        /// </summary>
        int CurrentUserId { get; set; }

        /// <summary>
        /// The role the user has -- can be non-zero only in server based playback/edit environments
        /// </summary>
        AcwShowSectionRoles Role { get; set; }

        /// <summary>
        /// The Titan Hub connection to the server
        /// </summary>
        ITitanHub TitanHub { get; }

        /// <summary>
        /// True once Connected has been raised and Disconnected has not followed.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Proxy class event that is raised when the connection to the server has been opened.
        /// </summary>
        event EventHandler Connected;

        /// <summary>
        /// Proxy class event that is raised when the connection to the server has been closed.
        /// </summary>
        event EventHandler Disconnected;

        /// <summary>
        /// Create a new TitanClientAdaptor using the supplied contract and event details
        /// </summary>
        /// <typeparam name="TContract"></typeparam>
        /// <typeparam name="TCallbackEvents"></typeparam>
        /// <param name="subscribeEventsAction"></param>
        /// <param name="unsubscribeEventsAction"></param>
        /// <returns></returns>
        TitanClientAdaptor<TContract, TCallbackEvents> GetClient<TContract, TCallbackEvents>(Action<TContract> subscribeEventsAction,
                                                                                             Action<TContract> unsubscribeEventsAction)
            where TContract : class
            where TCallbackEvents : class;
        /// <summary>
        /// Create a new TitanClientAdaptor using the supplied contract
        /// </summary>
        /// <typeparam name="TContract"></typeparam>
        /// <returns></returns>
        TitanClientAdaptor<TContract, INullInterface> GetClient<TContract>() where TContract : class;

        /// <summary>
        /// The description is optional; tokens group changes into one transaction.
        /// </summary>
        AcwTransactionToken CreateScriptToken(string description = null);
        AcwTransactionToken CreateToken(string description = null);

        /// <summary>
        /// Creates a token scoped to an edit of one property of a single Titan item.
        /// </summary>
        AcwTransactionToken CreatePropertyEditToken(int titanId, string propertyId, string description = null);
        /// <summary>
        /// Clears the token created by CreatePropertyEditToken.
        /// </summary>
        void ClearPropertyEditScriptToken();

        /// <summary>
        /// Returns the current time on the server, taking ServerTimeOffset into account.
        /// </summary>
        DateTime GetServerTime();

        /// <summary>
        /// Shifts a panel timestamp by ServerTimeOffset, so 10:00:00 with a +2s offset gives
        /// 10:00:02.
        /// </summary>
        DateTime ConvertLocalTimeToServerTime(DateTime panelTimeStamp);

        /// <summary>
        /// Offset from panel time to server time used by the conversions above.
        /// </summary>
        TimeSpan ServerTimeOffset { get; set; }
    }
}
