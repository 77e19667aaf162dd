/*
 * Builds Version objects from the numeric file or product version parts of a file's version
 * resource. The input is either an existing FileVersionInfo or one read from a FileInfo's full
 * path.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Weltezo.General.Utilities
{
    public static class VersionExtensions
    {
        public static Version GetFileVersion(this FileVersionInfo version)
        {
            // Uses the four numeric parts rather than the FileVersion string, so any text in that
            // string plays no part.
            return new Version(version.FileMajorPart, version.FileMinorPart, version.FileBuildPart, version.FilePrivatePart);
        }

        public static Version GetFileVersion(this FileInfo fileInfo)
        {
            return GetFileVersion(FileVersionInfo.GetVersionInfo(fileInfo.FullName));
        }

        public static Version GetProductVersion(this FileVersionInfo version)
        {
            return new Version(version.ProductMajorPart, version.ProductMinorPart, version.ProductBuildPart, version.ProductPrivatePart);
        }

        public static Version GetProductVersion(this FileInfo fileInfo)
        {
            return GetProductVersion(FileVersionInfo.GetVersionInfo(fileInfo.FullName));
        }
    }
}
