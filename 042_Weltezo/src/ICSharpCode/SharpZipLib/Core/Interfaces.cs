/*
 * Scan hooks: failure delegates for directories and files, a file and directory name transform,
 * and an IsMatch name filter.
 */
namespace ICSharpCode.SharpZipLib.Core {

    internal delegate void DirectoryFailureDelegate(object sender, ScanFailureEventArgs e);
    internal delegate void FileFailureDelegate(object sender, ScanFailureEventArgs e);

    internal interface INameTransform {
        string TransformFile(string name);
        string TransformDirectory(string name);
    }

    internal interface IScanFilter {
        bool IsMatch(string name);
    }
}
