/*
 * Request/response client for user records: creating and deleting users, checking existence,
 * reading one or all users' information, and setting section id, legend, icon and halo colour.
 * Each method forwards its arguments unchanged to the base class's Channel and returns its result.
 * Every call that changes a user takes an AcwTransactionToken, while the three reads do not.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Weltezo.Acw;
    using Weltezo.Acw.Titan.Users;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [CallbackBehaviorAttribute(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class UsersClient : Weltezo.Acw.AcwSessionClientBase<Weltezo.Acw.Titan.Users.IUsers>, Weltezo.Acw.Titan.Users.IUsers, Weltezo.Acw.IAcwServiceKeepAlive {
        
        /// <summary>
        /// Stores the binding and endpoint on the base class; the parameterless constructor below
        /// assigns neither.
        /// </summary>
        public UsersClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        public UsersClient() {
        }
        
        /// <summary>
        /// The returned int comes back from the channel unchanged; legend is sent exactly as given,
        /// with no checks here.
        /// </summary>
        public virtual int CreateUser(AcwTransactionToken token, string legend) {
            return this.Channel.CreateUser(token, legend);
        }
        
        public virtual bool DoesUserExist(int userId) {
            return this.Channel.DoesUserExist(userId);
        }
        
        /// <summary>
        /// Neither this nor GetUserInformation caches results, so every call goes through the
        /// channel.
        /// </summary>
        public virtual System.Collections.Generic.List<AcwUserInformation> GetUsersInformation() {
            return this.Channel.GetUsersInformation();
        }
        
        public virtual AcwUserInformation GetUserInformation(int userId) {
            return this.Channel.GetUserInformation(userId);
        }
        
        public virtual void SetUserPropertySectionId(AcwTransactionToken token, int userId, string sectionId) {
            this.Channel.SetUserPropertySectionId(token, userId, sectionId);
        }
        
        public virtual void SetLegend(AcwTransactionToken token, int userId, string value) {
            this.Channel.SetLegend(token, userId, value);
        }
        
        public virtual void SetIconId(AcwTransactionToken token, int userId, int iconId) {
            this.Channel.SetIconId(token, userId, iconId);
        }
        
        public virtual void SetHalo(AcwTransactionToken token, int userId, AcwColour halo) {
            this.Channel.SetHalo(token, userId, halo);
        }
        
        public virtual void DeleteUser(AcwTransactionToken token, int userId) {
            this.Channel.DeleteUser(token, userId);
        }
        
        /// <summary>
        /// Keep-alive probe: Channel is cast to IAcwServiceKeepAlive, so a channel object lacking
        /// that interface throws InvalidCastException here.
        /// </summary>
        public virtual bool Ping() {
            return ((Weltezo.Acw.IAcwServiceKeepAlive)(this.Channel)).Ping();
        }
    }
}
