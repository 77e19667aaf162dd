/*
 * Resolves menu input into a Handle through an IHandleSearcher. A HandleReference is looked up
 * directly. An int or AcwUserNumber is looked up in the default group named by the
 * MenuProviderAttribute on the action's declaring type. Strings of the form "<group>ID=n",
 * "<group>UN=n" or "Location=group,a,b" pick their lookup by the key before '='. Any other input
 * is returned unchanged.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.General.Utilities;
using System.Reflection;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class HandleSearchMenuPropertyConverter : MenuPropertyConverter<Handle>
    {
        private readonly IHandleSearcher handles;

        public HandleSearchMenuPropertyConverter(IHandleSearcher handles)
        {
            this.handles = handles;
        }

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        /// <summary>
        /// Reads the DefaultHandle of the MenuProviderAttribute on the action's declaring type;
        /// returns an empty string if there is none.
        /// </summary>
        public string GetDefaultHandle(MethodInfo actionInfo)
        {
            string defaultHandle = string.Empty;

            Type t = actionInfo.DeclaringType; 
            // Because inherit is false, only attributes declared directly on the type count, and
            // the first match is used.
            var atts = t.GetCustomAttributes(typeof(MenuProviderAttribute), false);
            if (atts.Length == 0)
            {
                return defaultHandle;
            }
            MenuProviderAttribute provider = (MenuProviderAttribute)atts[0];
            defaultHandle = provider.DefaultHandle;
            return defaultHandle;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is HandleReference)
            {
                Handle handle = handles.GetHandle((HandleReference)value);
                if (handle == null)
                {
                    return (HandleReference)value;
                }
                else
                {
                    return handle;
                }
            }
            if (value is AcwUserNumber || value is int)
            {
                // The parameter must be the action's MethodInfo; any other type makes this cast
                // throw InvalidCastException.
                string defaultHandle = GetDefaultHandle((MethodInfo)parameter);

                if (!string.IsNullOrEmpty(defaultHandle))
                {
                    if (value is AcwUserNumber)
                    {
                        // Validate turns a missing handle into an exception, so these two paths
                        // never return null.
                        return Validate(handles.GetHandleFromUserNumber(defaultHandle, (AcwUserNumber)value));
                    }

                    if (value is int)
                    {
                        Handle retHandle = handles.GetHandleFromId(defaultHandle, (int)value);
                        return Validate(retHandle);
                    }
                }
                else
                {
                    // Without a default group there is no group to search in, so a bare number is
                    // rejected.
                    throw new NotImplementedException("RootNamespace not added.");
                }
            }
            if (value is string)
            {
                // Exactly one '=' is required. "GroupAID=5" splits into "GroupAID" and "5", and
                // more or fewer parts fall through unchanged.
                string[] parts = ((string)value).Split('=');
                if (parts.Length == 2)
                {
                    if (parts[0].EndsWith("ID"))
                    {
                        // The ID and UN paths are not validated and may return null, and the id is
                        // passed as parsed, without the one-based shift that the Location path
                        // applies.
                        return FindHandleByID(parts[0].TrimEnd("ID"), parts[1]);
                    }
                    if (parts[0].EndsWith("UN"))
                    {
                        return FindHandleByUserNumber(parts[0].TrimEnd("UN"), parts[1]);
                    }
                    if (parts[0] == "Location")
                    {
                        return FindHandleByLocation(parts[1]);
                    }
                }
            }

            return value;
        }

        private Handle Validate(Handle handle)
        {
            if(handle == null)
            {
                throw new ArgumentNullException("Could not find handle");
            }
            return handle;
        }

        private Handle FindHandleByID(string group, string search)
        {
            // int.Parse throws FormatException when the search text is not numeric.
            int id = int.Parse(search);
            return handles.GetHandleFromId(group, id);
        }

        private Handle FindHandleByUserNumber(string group, string search)
        {
            return handles.GetHandleFromUserNumber(group, AcwUserNumber.Parse(search));
        }

        private Handle FindHandleByLocation(string search)
        {
            // Example: "GroupA,2,5" looks up GroupA with 1 and 4, "GroupA,5" looks up GroupA with
            // 4, and a single part returns null. Parts beyond the third are ignored.
            string[] parts = search.Split(',');

            if (parts.Length > 2)
            {
                return handles.GetHandle(parts[0], int.Parse(parts[1]) - 1, int.Parse(parts[2]) - 1);
            }
            else if (parts.Length > 1)
            {
                return handles.GetHandle(parts[0], int.Parse(parts[1]) - 1);
            }
            return null;
        }
    }
}
