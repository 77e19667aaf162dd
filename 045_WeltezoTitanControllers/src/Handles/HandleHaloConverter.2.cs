/*
 * Combines two menu properties, a halo on/off flag and a view mode, into the single HandleHaloView
 * that the handle halo should show.
 */
namespace Weltezo.Titan.Controllers.Handles
{
    using Weltezo.Menus;
    using Weltezo.Menus.Converters;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class HandleHaloConverter: IMultiPropertyConverter
    {

        public string Id { get; set; }

        #region IMultiPropertyConverter Members

        public object Convert(IEnumerable<ActionParameter> values, object parameter)
        {
            ActionParameter[] actionParameters = values.ToArray();
            if (actionParameters.Length != 2)
            {
                throw new ArgumentException("HandleHaloConverter must have two properties.");
            }
            // A first value that is not a bool, such as null, counts as active, and a missing view
            // mode falls back to Custom. So (false, anything) gives Disabled and (null, null)
            // gives Custom.
            bool haloActive = (actionParameters[0].Value as bool?).GetValueOrDefault(true);
            HandleHaloView viewMode = (actionParameters[1].Value as HandleHaloView?).GetValueOrDefault(HandleHaloView.Custom);
            return haloActive ? viewMode : HandleHaloView.Disabled;
        }

        #endregion
    }
}
