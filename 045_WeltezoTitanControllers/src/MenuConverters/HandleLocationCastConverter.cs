/*
 * Resolves menu values to Handle objects through the HandleController given to the constructor. A
 * HandleReference is looked up directly. A list of two items is read as type and one-based
 * location, and a list of three items as type, one-based page and location; the numbers are made
 * zero-based before the lookup. When no handle is found, a HandleReference is returned in place of
 * a Handle, and values of any other shape come back unchanged.
 */
using System;
using System.Collections.Generic;
using Weltezo.Menus.Converters;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class HandleLocationCastConverter : MenuPropertyConverter<Handle>
    {
        private readonly HandleController handles;

        public HandleLocationCastConverter(HandleController handles)
        {
            this.handles = handles;
        }

        public override object Convert(object value, Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

		public override object ConvertBack(object value, Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            if(value is HandleReference) {
                Handle h = handles.GetHandle((HandleReference)value);
                // When the controller finds no handle, the incoming reference itself is returned.
                return h == null ? (object)(HandleReference)value : h;
            }
            
            if (value is List<object>) {
               List<object> listVal = value as List<object>;
               // Example: a type string followed by 2 and "5" gives page 1 and location 4. A type
               // string followed by 5 gives location 4. Items that are neither int nor string
               // leave the index at 0, and non-numeric strings make Int32.Parse throw.
               if (listVal.Count == 2 || listVal.Count == 3) {
                   if (listVal[0] is String) {
                       string type = (string)listVal[0];
                       int page = 0, locn = 0;
                       if (listVal.Count == 3) {
                           if (listVal[1] is Int32) page = ((int)listVal[1]) - 1;
                           if (listVal[1] is String) page = Int32.Parse((string)listVal[1]) - 1;

                           if (listVal[2] is Int32) locn = ((int)listVal[2]) - 1;
                           if (listVal[2] is String) locn = Int32.Parse((string)listVal[2]) - 1;
                       }
                       else {
                           if (listVal[1] is Int32) locn = ((int)listVal[1]) - 1;
                           if (listVal[1] is String) locn = Int32.Parse((string)listVal[1]) - 1;
                       }

                       // Without a page the lookup is on the group's current page.
                       Handle h = listVal.Count == 3 ? handles.GetHandle(type, page, locn) : handles.GetHandle(type, locn);
                       // For two-item lists, the returned reference carries page 0.
                       return h == null ? (object)new HandleReference(type, page, locn) : h;
                   }
               }
            }

            return value;
        }
    }
}
