/*
 * Runs a supplied handler through the delegate's asynchronous invocation and reports its result or
 * exception through the AcwAsyncResult base. The constructor starts the work; completion comes
 * from the constructor itself when the invocation finished synchronously and from the OnWork
 * callback otherwise, and OnWork skips the synchronous case so completion happens only once.
 */
using System;

namespace Weltezo.Acw.Titan
{
    public class AsyncServerOperation<TData, TResult> : AcwAsyncResult<TResult>
    {
        public delegate TResult OperationHandler(object state, TData data);
        OperationHandler Operation;

        public AsyncServerOperation(AsyncCallback callback, object state, TData data,
                            OperationHandler workDelegate)
                            : base(callback, state)
        {
            this.Operation = workDelegate;

            IAsyncResult result = Operation.BeginInvoke(state, data, OnWork, null);

            if (result.CompletedSynchronously)
            {
                CompleteWork(result, /*synchronous*/ true);
                return;
            }
        }

        private void OnWork(IAsyncResult result)
        {
            if (result.CompletedSynchronously)
                return;

            try
            {
                CompleteWork(result, false);
            }
            catch (Exception ex)
            {
                // Base class signals when the
                // AsyncOperation has completed.
                Complete(false, ex);
            }
        }

        /// <summary>
        /// EndInvoke returns the handler's result or rethrows its exception, and the wait handle is
        /// closed either way. On the constructor path such an exception reaches the caller, while
        /// OnWork passes it to the base Complete.
        /// </summary>
        void CompleteWork(IAsyncResult result, bool synchronous)
        {
            TResult imageData;
            try
            {
                imageData = Operation.EndInvoke(result);
            }
            finally
            {
                result.AsyncWaitHandle.Close();
            }
            Complete(imageData, synchronous);
        }
    }
}
