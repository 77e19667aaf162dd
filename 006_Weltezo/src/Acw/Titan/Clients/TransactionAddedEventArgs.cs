/*
 * Event arguments for TransactionAdded, carrying the AcwRestorePoint that UndoClient receives in
 * its TransactionAdded callback.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;
    
    
    public class TransactionAddedEventArgs : EventArgs {
        
        private AcwRestorePoint info;
        
        public virtual AcwRestorePoint Info {
            get {
                return this.info;
            }
            set {
                this.info = value;
            }
        }
    }
}
