/*
 * Adapts a delegate into a menu property converter. Convert invokes the delegate dynamically with
 * either the value alone or the value and the converter parameter, and TargetType is the
 * delegate's return type. Only one direction is supported, so ConvertBack always throws. The
 * generic subclasses fix the one- or two-argument form, and the internal constructor infers it
 * from the delegate's parameter count.
 */
using System;

namespace Weltezo.Menus.Converters
{
    public class FunctionAsConverter : MenuPropertyConverter
    {
        readonly Delegate functionDelegate;
        readonly bool includeParameter;

        protected FunctionAsConverter(Delegate functionDelegate, bool includeParameter)
        {
            this.functionDelegate = functionDelegate;
            this.includeParameter = includeParameter;
        }

        /// <summary>
        /// A delegate method with exactly two parameters receives the converter parameter as its
        /// second argument. Any other count gets the value alone.
        /// </summary>
        internal FunctionAsConverter(Delegate functionDelegate)
            : this(functionDelegate, functionDelegate.Method.GetParameters().Length == 2)
        {}


        public override Type TargetType
        {
            // For example, a Func<int, string> gives string.
            get { return functionDelegate.Method.ReturnType; }
        }

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (includeParameter)
            {
                // DynamicInvoke wraps an exception thrown by the delegate in a
                // TargetInvocationException.
                return functionDelegate.DynamicInvoke(value, parameter);
            }
                
            return functionDelegate.DynamicInvoke(value);
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotSupportedException();
        }
    }


    public class FunctionAsConverter<T, TResult> : FunctionAsConverter
    {
        public FunctionAsConverter(Func<T, TResult> converterFunction)
            : base(converterFunction, false)
        { }
    }

    public class FunctionAsConverter<TValue, TParameter, TResult> : FunctionAsConverter
    {
        public FunctionAsConverter(Func<TValue, TParameter, TResult> converterFunction)
            : base(converterFunction, true)
        { }
    }

}
