/*
 * Runs a caller-supplied handler through a delegate BeginInvoke and reports its result or
 * exception through the BranoliaAsyncResult base. If the call completes synchronously, the
 * constructor finishes it. Otherwise the OnWork callback finishes it. Both paths go through
 * CompleteWork, which ends the call, closes its wait handle and passes the result to Complete.
 */
namespace Weltezo.Branolia.Titan
{
    public class AsyncServerOperation<TData, TResult> : BranoliaAsyncResult<TResult>
    {
        public delegate TResult OperationHandler(
            object state,
            TData data);
        private AsyncServerOperation<TData, TResult>.OperationHandler Operation;

        public AsyncServerOperation(
            System.AsyncCallback callback,
            object state,
            TData data,
            AsyncServerOperation<TData, TResult>.OperationHandler workDelegate)
          : base(callback, state)
        {
            this.Operation = workDelegate;
            System.IAsyncResult result = this.Operation.BeginInvoke(state, data, new System.AsyncCallback(this.OnWork), (object)null);
            // Only a synchronous completion is finished here. OnWork returns early for that case,
            // so the result is completed once.
            if (!result.CompletedSynchronously)
                return;
            // This path has no catch, so an exception from the handler escapes the constructor.
            this.CompleteWork(result, true);
        }

        private void OnWork(System.IAsyncResult result)
        {
            if (result.CompletedSynchronously)
                return;
            try
            {
                this.CompleteWork(result, false);
            }
            catch (System.Exception ex)
            {
                // Handler exceptions rethrown by EndInvoke go to Complete instead of escaping on
                // the callback thread.
                this.Complete(false, ex);
            }
        }

        private void CompleteWork(System.IAsyncResult result, bool synchronous)
        {
            TResult result1;
            try
            {
                result1 = this.Operation.EndInvoke(result);
            }
            finally
            {
                // The wait handle is closed even when EndInvoke throws.
                result.AsyncWaitHandle.Close();
            }
            this.Complete((TResult)result1, synchronous);
        }
    }
}
