using System;
using System.IO;

namespace Log_Collector
{
  /// <summary>
  /// A folder to collect: the files whose names match FileRegExp and, unless IgnoreDateRange is set, that were
  /// written in the chosen date range. A compile callback fills the folder just before it is collected.
  /// </summary>
  public class FileCollectInfo
  {
    private readonly Action<FileCollectInfo> compileCallback;

    public FileCollectInfo(DirectoryInfo directoryInfo, string fileRegExp = ".*")
    {
      this.DirectoryInfo = directoryInfo;
      this.FileRegExp = fileRegExp;
    }

    public FileCollectInfo(string path, string fileRegExp = ".*")
      : this(string.IsNullOrEmpty(path) ? null : new DirectoryInfo(path), fileRegExp)
    {
    }

    public FileCollectInfo(string path, Action<FileCollectInfo> compileCallback)
      : this(path)
    {
      this.compileCallback = compileCallback;
    }

    public DirectoryInfo DirectoryInfo { get; }

    public string FileRegExp { get; }

    public bool IgnoreDateRange { get; set; }

    public bool HasCompileCallback => this.compileCallback != null;

    public void Compile()
    {
      this.compileCallback?.Invoke(this);
    }

    public override bool Equals(object obj)
    {
      return obj is FileCollectInfo other &&
        string.Equals(this.DirectoryInfo?.FullName, other.DirectoryInfo?.FullName, StringComparison.OrdinalIgnoreCase) &&
        this.FileRegExp == other.FileRegExp &&
        this.IgnoreDateRange == other.IgnoreDateRange;
    }

    public override int GetHashCode()
    {
      return StringComparer.OrdinalIgnoreCase.GetHashCode(this.DirectoryInfo?.FullName ?? string.Empty) ^ (this.FileRegExp?.GetHashCode() ?? 0);
    }
  }
}
