/*
 * Resolves a menu value to a single Handle through an IHandleSearcher. A HandleReference is looked
 * up directly; a bare int or user number is searched within the default handle group, read from
 * the MenuProviderAttribute on the action's declaring type, which requires parameter to be the
 * action's MethodInfo. Text of the form key=value or key:value selects lookup by ID, user number
 * or location, and values it cannot interpret are returned unchanged.
 */
using System;
using System.Linq;
using System.Reflection;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Titan.Controllers.Handles;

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
        /// Reads DefaultHandle from a MenuProviderAttribute placed directly on the method's
        /// ReflectedType, without searching inherited attributes, and returns an empty string when
        /// there is none.
        /// </summary>
        public string GetDefaultHandle(MethodInfo actionInfo)
        {
            var rootNamespace = string.Empty;

            var providerAttribute = actionInfo.ReflectedType.GetCustomAttributes(typeof(MenuProviderAttribute), false).FirstOrDefault() as MenuProviderAttribute;

			if (providerAttribute != null)
			{
                rootNamespace = providerAttribute.DefaultHandle;
			}

            return rootNamespace;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is HandleReference)
            {
                var handle = handles.GetHandle((HandleReference)value);
                if (handle == null)
                {
                    // Not found, return original value.  Validation fails elsewhere.
                    return (HandleReference)value;
                }
                else
                {
                    return handle;
                }
            }
			else if (value is AcwUserNumber || value is int)
			{
                // The cast throws InvalidCastException if parameter is not a MethodInfo; an empty
                // group name leads to the NotImplementedException below instead of a lookup.
                var handleName = GetDefaultHandle((MethodInfo)parameter);
				if (!string.IsNullOrEmpty(handleName))
				{
                    if (value is AcwUserNumber)
                    {
                        // The value is a user number.
                        return Validate(handles.GetHandleFromUserNumber(handleName, (AcwUserNumber)value),
                                            $"Unable to find handle in group '{handleName}' with user number '{value}'.");
                    }
                    else if (value is int)
                    {
                        // The value is an ID.
                        return Validate(handles.GetHandleFromId(handleName, (int)value),
                                            $"Unable to find handle in group '{handleName}' with index '{value}'.");
                    }
				}
                else
                {
                    throw new NotImplementedException("RootNamespace not added.");
                }
			}
			else if (value is string)
			{
				// Both '=' and ':' separate, so "Location=Desk,2" and "Location:Desk,2" behave the
				// same; text with more than one separator yields more than two parts and falls
				// through to be returned unchanged.
				var parts = ((string)value).Split(new char[] { '=', ':' });
                if (parts.Length == 2)
                {
                    if (parts[0].EndsWith("ID"))
                    {
                        // Find by index name.
                        return FindHandleByID(parts[0].TrimEnd("ID"), parts[1]);
                    }
                    else if (parts[0].EndsWith("UN"))
                    {
                        // Find by user number name.
                        return FindHandleByUserNumber(parts[0].TrimEnd("UN"), parts[1]);
                    }
                    else if (parts[0] == "Location")
                    {
                        // Find at location.  Single manipulator
                        return FindHandleByLocation(parts[1]);
                    }
                }
			}

		    return value;
		}
        
        /// <summary>
        /// Turns a failed lookup into an ArgumentNullException carrying the given message, so int
        /// and user-number inputs fail here instead of passing null on.
        /// </summary>
        Handle Validate(Handle handle, string message = "Could not find handle")
        {
            if (handle == null)
            {
                throw new ArgumentNullException("handle", message);
            }
            return handle;
        }

        Handle FindHandleByID(string group, string search)
		{
			// int.Parse throws FormatException for non-numeric text; the result is not passed
			// through Validate, so a missing handle comes back as null.
			var index = int.Parse(search);
            return handles.GetHandleFromId(group, index);
		}

        Handle FindHandleByUserNumber(string group, string search)
		{
			return handles.GetHandleFromUserNumber(group, AcwUserNumber.Parse(search));
		}

        Handle FindHandleByLocation(string search)
        {
            // The first comma part names the group and the next one or two are positions reduced
            // by 1: "Desk,2,3" calls GetHandle("Desk", 1, 1), "Desk,2" calls GetHandle("Desk", 1),
            // and text with no comma gives null.
            var parts = search.Split(',');
            if (parts.Length > 2)
            {
                var x = int.Parse(parts[1]) - 1;
                var y = int.Parse(parts[2]) - 1;
                return handles.GetHandle(parts[0], x, y);
            }
            else if (parts.Length > 1)
            {
                var x = int.Parse(parts[1]) - 1;
                return handles.GetHandle(parts[0], x);
            }
            return null;
        }
	}
}
