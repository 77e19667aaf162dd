/*
 * Combines two bound values into a HandleHaloView: the first is a flag and the second is the view
 * to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Titan.Controllers;

namespace Weltezo.Titan.Controllers.Handles
{
    public class HandleHaloConverter : IMultiPropertyConverter
    {
        public string Id { get; set; }

        public object Convert(IEnumerable<ActionParameter> values, object parameter)
        {
            var v = values.ToArray();
            if(v.Length != 2)
            {
                throw new ArgumentException("HandleHaloConverter must have two properties.");
            }
            // A missing or non-bool flag counts as true, and a missing or non-HandleHaloView state
            // counts as Custom; a false flag yields None whatever the state.
            var bplusOnly = (v[0].Value as bool?).GetValueOrDefault(true);
            var state =  (v[1].Value as HandleHaloView?).GetValueOrDefault(HandleHaloView.Custom);
            return bplusOnly ? state : HandleHaloView.None;
        }
    }
}
