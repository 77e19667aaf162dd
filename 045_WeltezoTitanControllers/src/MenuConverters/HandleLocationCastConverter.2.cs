/*
 * Resolves menu input into a Handle through a HandleController. A HandleReference is looked up
 * directly. A list of two or three items with the group name first is read as a one-based location
 * and looked up by group, optional user number and id. When no handle is found a HandleReference
 * is returned instead, and any other input is returned unchanged.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Titan.Controllers.Handles;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class HandleLocationCastConverter : MenuPropertyConverter<Handle>
    {
        /// <summary>
        /// The lookup source for every conversion back; Convert does not use it.
        /// </summary>
        private readonly HandleController handles;

        public HandleLocationCastConverter(HandleController handles)
        {
            this.handles = handles;
        }

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if(value is HandleReference)
            {
                Handle handle = handles.GetHandle((HandleReference)value);
                if (handle == null)
                {
                    // An unresolved reference is handed back as is rather than as null.
                    return (HandleReference)value;
                }
                else
                {
                    return handle;
                }
            }
            if(value is List<object>)
            {
                List<object> collection = value as List<object>;

                // Lists of any other length, or whose first item is not a string, fall through and
                // are returned unchanged.
                if(collection.Count == 2 || collection.Count == 3)
                {
                    if(collection[0] is string)
                    {
                        string group = (string)collection[0];
                        int userNumber = 0;
                        int id = 0;

                        // Example: ["GroupA", 2, 5] or ["GroupA", "2", "5"] gives user number 1
                        // and id 4. An item that is neither int nor string leaves its index at 0,
                        // and a non-numeric string makes int.Parse throw.
                        if(collection.Count == 3)
                        {
                            if(collection[1] is int)
                            {
                                userNumber = (int)collection[1] - 1;
                            }
                            if(collection[1] is string)
                            {
                                userNumber = int.Parse((string)collection[1]) - 1;
                            }
                            if(collection[2] is int)
                            {
                                id = (int)collection[2] - 1;
                            }
                            if(collection[2] is string)
                            {
                                id = int.Parse((string)collection[2]) - 1;
                            }
                        }
                        else
                        {
                            // Two items mean group and id only, so ["GroupA", 5] gives id 4 and
                            // leaves the user number at 0.
                            if(collection[1] is int)
                            {
                                id = (int)collection[1] - 1;
                            }
                            if(collection[1] is string)
                            {
                                id = int.Parse((string)collection[1]) - 1;
                            }
                        }

                        // Without a user number the lookup is on the group's current page.
                        Handle handle = collection.Count == 3 ? handles.GetHandle(group, userNumber, id) : handles.GetHandle(group, id);
                        if (handle == null)
                        {
                            // The reference carries the zero-based indexes, with user number 0
                            // when the list had two items.
                            return new HandleReference(group, userNumber, id);
                        }
                        else
                        {
                            return handle;
                        }
                    }
                }
            }
            return value;
        }
    }
}
