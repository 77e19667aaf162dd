/*
 * Defines the identity, display name, tags and directory path of an icon that a library stores.
 */
using System.Collections.Generic;

namespace Weltezo.General.IconLibrary
{
    public interface IScribbleIcon
    {
        string Id { get; }
        string Name { get; set; }
        List<string> Tags { get; set; }

        string DirectoryPath { get; set; }
    }
}
