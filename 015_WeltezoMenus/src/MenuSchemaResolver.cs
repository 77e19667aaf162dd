using System;
using System.Xml;
using System.Reflection;
using System.IO;

namespace Weltezo.Menus
{
    /// <summary>
    /// Resolves Schema for Menus
    /// </summary>
    public class MenuSchemaResolver : XmlUrlResolver
    {
        private Assembly resourceAssembly;
        private string schemaNamespace = string.Empty;

        /// <summary>
        /// Constructor for schema resolver, with a specified resource assembly and schema namespace
        /// </summary>
        /// <param name="resourceAssembly">The assembly containing the schema</param>
        /// <param name="schemaNamespace">The namespace of the schema</param>
        public MenuSchemaResolver(Assembly resourceAssembly, string schemaNamespace)
        {
            // The schema namespace may be null or empty, in which case the resource name starts
            // with a dot.
            if (resourceAssembly == null)
                throw new ArgumentNullException("resourceAssembly must not be null");

            this.resourceAssembly = resourceAssembly;
            this.schemaNamespace = schemaNamespace;
        }

        /// <summary>
        /// Loads a requested file schema from the embedded resources of the resource assembly
        /// </summary>
        /// <param name="absoluteUri">The URI of the requested entity</param>
        /// <param name="role">Unused</param>
        /// <param name="ofObjectToReturn">Unused</param>
        /// <returns>The resource stream, or null if the URI is not a file</returns>
        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            // Only file URIs are served, and then only by file name, so any directory part of the
            // path is ignored.
            if (absoluteUri.IsFile)
            {
                //Load schema from embedded resource in assembly
                string filename = Path.GetFileName(absoluteUri.AbsolutePath);
                // Returns null when the assembly has no embedded resource named
                // namespace.filename.
                return resourceAssembly.GetManifestResourceStream(schemaNamespace + "." + filename);
            }

            return null;
        }
    }
}
