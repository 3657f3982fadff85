// Replacement of Veltelio.FileSystem (not served by any registry): the members that
// VeltelioMill calls, over System.IO.
using System;

namespace Veltelio.FileSystem
{
  /// <summary>
  /// A file path; the file need not exist.
  /// </summary>
  public class File
  {
    /// <summary>
    /// Throws for a path that cannot name a file: null, empty, invalid, or ending in a separator.
    /// </summary>
    public File(string path)
    {
      FullName = System.IO.Path.GetFullPath(path);
      if (System.IO.Path.GetFileName(FullName).Length == 0)
      {
        throw new ArgumentException("The path " + path + " does not name a file.", "path");
      }
    }

    public string FullName { get; }

    public bool Exists { get { return System.IO.File.Exists(FullName); } }
  }

  /// <summary>
  /// A directory path; the directory need not exist.
  /// </summary>
  public class Directory
  {
    /// <summary>
    /// Throws for a path that cannot name a directory: null, empty or invalid.
    /// </summary>
    public Directory(string path)
    {
      FullName = System.IO.Path.GetFullPath(path);
    }

    public string FullName { get; }
  }
}
