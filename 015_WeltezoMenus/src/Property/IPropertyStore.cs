using System;
using System.Collections.Generic;
using Weltezo.Menus.Converters;
using Weltezo.Menus.TextInput;
namespace Weltezo.Menus.Property
{
    /// <summary>
    /// Tracks and stores information about <see cref="MenuProperty"/>'s 
    /// </summary>
    public interface IPropertyStore
    {
        /// <summary>
        /// Registers a property using a <paramref name="id"/>
        /// </summary>
        /// <param name="id">The <paramref name="id"/> to use.</param>
        void RegisterProperty(string id);

        /// <summary>
        /// Registers a property using a <paramref name="id"/>
        /// </summary>
        /// <param name="id">The <paramref name="id"/> to use.</param>
        /// <param name="defaultValue">The default value.</param>
        ActionParameter RegisterProperty(string id, object defaultValue);

        /// <summary>
        /// Register a user interface property.
        /// </summary>
        /// <param name="property">The property.</param>
        void RegisterMenuProperty(MenuProperty property);

        /// <summary>
        /// Registers a properties found in the specified class <paramref name="actionProvider"/> and returns
        /// the Id's that were registered.
        /// </summary>
        /// <param name="actionProvider">The action provider.</param>
        /// <param name="rootNamespace">The root namespace</param>
        List<string> RegisterProperties(object actionProvider, string rootNamespace);

        /// <summary>
        /// Determines whether a property exists with the specified <paramref name="id"/>
        /// </summary>
        /// <param name="id">The <paramref name="id"/> string.</param>
        /// <returns>
        ///     <c>true</c> if [has property] [the specified id]; otherwise, <c>false</c>.
        /// </returns>
        bool PropertyExists(string id);

        /// <summary>
        /// Gets the <see cref="ActionParameter"/> for a specified <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The <paramref name="id"/>.</param>
        /// <returns>The <see cref="ActionParameter"/> for the <paramref name="id"/>.</returns>
        ActionParameter GetProperty(string id);

        /// <summary>
        /// Gets an <see cref="ActionParameter"/> for a <paramref name="propertyReference"/>
        /// to an internal property.
        /// </summary>
        /// <param name="propertyReference">The property reference.</param>
        /// <returns>An <see cref="ActionParameter"/> for the <paramref name="propertyReference"/>.</returns>
        ActionParameter GetProperty(MenuPropertyLink propertyReference);

        /// <summary>
        /// Gets an <see cref="ActionParameter"/> for a <paramref name="propertyReference"/>
        /// to an internal JS property.
        /// </summary>
        /// <param name="propertyReference">The property reference.</param>
        /// <returns>An <see cref="ActionParameter"/> for the <paramref name="propertyReference"/>.</returns>
        ActionParameter GetProperty(MultiPropertyLink propertyReference);

        /// <summary>
        /// Gets the <paramref name="property"/> for the specifid <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The <paramref name="id"/>.</param>
        /// <param name="property">The property.</param>
        /// <returns><c>true</c> if the <paramref name="property"/> is found, <c>false</c> otherwise.</returns>
        bool TryGetProperty(string id, out ActionParameter property);

        /// <summary>
        /// Gets an <see cref="ActionParameter"/> for a <paramref name="propertyReference"/>
        /// to an internal JS property.
        /// </summary>
        /// <param name="propertyReference">The property reference.</param>
        /// <param name="property">The property.</param>
        /// <returns><c>true</c> if the <paramref name="property"/> is found, <c>false</c> otherwise.</returns>
        bool TryGetProperty(MenuPropertyLink propertyReference, out ActionParameter property);

        /// <summary>
        /// Sets the <paramref name="value"/> for the specified <paramref name="id"/> by the specified <paramref name="author"/>.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        /// <param name="author">The author credentials.</param>
        /// <exception cref="Exception">The property [<paramref name="id"/>] does not exist.</exception>
        void SetProperty(string id, Object value, MenuPropertyAuthorCredentials author);
        
        /// <summary>
        /// Tries to sets the <paramref name="value"/> for the specified <paramref name="id"/> by the specified <paramref name="author"/>.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        /// <param name="author">The author credentials.</param>
        bool TrySetProperty(string id, Object value, MenuPropertyAuthorCredentials author);
        
        /// <summary>
        /// Deregisters the property for the <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The <paramref name="id"/> to de-register.</param>
        void DeRegisterProperty(string id);

        /// <summary>
        /// Fires the property changed events for the specified Id 
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="e">The <see cref="Weltezo.Menus.Property.ActionParameterChangedEventArgs" /> instance containing the event data.</param>
        void FirePropertyChangedEvents(string id, ActionParameterChangedEventArgs e);

        /// <summary>
        /// Gets the converters for the property <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The <paramref name="id"/>.</param>
        IMenuPropertyConverter GetConverter(string id);

        /// <summary>
        /// Gets the first converter associated with <see cref="parameterName" />
        /// </summary>
        /// <param name="parameterName">The parameter name to find a converter for.</param>
        /// <param name="converter">The converter.</param>
        /// <returns>True if converter found for parameter name, False otherwise.</returns>
        bool TryGetParameterConverter(string parameterName, out IMenuPropertyConverter converter);

        /// <summary>
        /// Gets the first converter associated with <see cref="parameterType" />
        /// </summary>
        /// <param name="parameterType">The type to get the converter for.</param>
        /// <param name="converter">The converter.</param>
        /// <returns>True if converter found for parameter name, False otherwise.</returns>
        bool TryGetParameterConverter(Type parameterType, out IMenuPropertyConverter converter);

        /// <summary>
        /// Gets the default value for the parameter <paramref name="parameterName"/>.
        /// </summary>
        /// <param name="parameterName">The parameter</param>
        object GetDefaultParameterValue(string parameterName);
        
        /// <summary>
        /// Gets a converter for the specified <paramref name="type"/>
        /// </summary>
        /// <param name="type">The type to get the converter for.</param>
        /// <param name="converter">The converter.</param>
        /// <returns>True if converter found for type, False otherwise.</returns>
        bool TryGetConverter(Type type, out IMenuPropertyConverter converter);

        /// <summary>
        /// Registers a converter <paramref name="converter"/> for the specified <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The <paramref name="id"/>.</param>
        /// <param name="converter">The <see cref="IMenuPropertyConverter"/> to use.</param>
        void RegisterConverter(string id, IMenuPropertyConverter converter);
        
        /// <summary>
        /// Registers a converter that is decorated with <see cref="MenuPropertyConverterAttribute"/>  in the <paramref name="actionProvider" />
        /// and returns the Id's that were registered.
        /// </summary>
        /// <param name="actionProvider">The action provider.</param>
        /// <param name="rootNamespace">The root namespace</param>
        List<string> RegisterConverters(object actionProvider, string rootNamespace);
    }
}
