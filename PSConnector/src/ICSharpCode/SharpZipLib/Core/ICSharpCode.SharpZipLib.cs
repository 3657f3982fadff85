/*
 * Declares callback signatures, small interfaces and enums for the core, tar, zip and compression
 * namespaces, with no logic of their own. The delegates fix the shapes of the scan, failure,
 * progress and test-result callbacks. The interfaces let callers plug in name transforms, name
 * filters, archive storage and entry data sources. The enums name compression methods, update
 * modes, test stages and strategies, Zip64 use and deflate strategies.
 */
namespace ICSharpCode.SharpZipLib.Core {
  public delegate void CompletedFileHandler(object sender, ScanEventArgs e);
  public delegate void DirectoryFailureHandler(object sender, ScanFailureEventArgs e);
  public delegate void FileFailureHandler(object sender, ScanFailureEventArgs e);

  public interface INameTransform {
    string TransformFile(string name);
    string TransformDirectory(string name);
  }

  public interface IScanFilter {
    bool IsMatch(string name);
  }

  public delegate void ProcessDirectoryHandler(object sender, DirectoryEventArgs e);
  public delegate void ProcessFileHandler(object sender, ScanEventArgs e);
  public delegate void ProgressHandler(object sender, ProgressEventArgs e);
}

namespace ICSharpCode.SharpZipLib.Tar {
  public delegate void ProgressMessageHandler(TarArchive archive, TarEntry entry, string message);
}

namespace ICSharpCode.SharpZipLib.Zip {
  /// <summary>
  /// Each member has an explicit value, for example Deflated is 8 and WinZipAES is 0x63, or 99, so
  /// a rename keeps the number while editing a number changes what a cast from int yields.
  /// </summary>
  public enum CompressionMethod {
    Stored = 0x0000, //  (The file is stored (no compression))

    Deflated = 0x0008, // Deflated

    Deflate64 = 0x0009, // Deflate64

    BZip2 = 0x0B, // BZip2

    WinZipAES = 0x63, // WinZip AES
  }

  public enum FileUpdateMode {
    Safe,
    Direct
  }

  public interface IArchiveStorage {
    FileUpdateMode UpdateMode {
      get;
    }

    System.IO.Stream GetTemporaryOutput();
    System.IO.Stream ConvertTemporaryToFinal();
    System.IO.Stream MakeTemporaryCopy(System.IO.Stream stream);
    System.IO.Stream OpenForDirectUpdate(System.IO.Stream stream);
    void Dispose();
  }

  public interface IDynamicDataSource {
    System.IO.Stream GetSource(ZipEntry entry, string name);
  }

  public interface IStaticDataSource {
    System.IO.Stream GetSource();
  }

  internal interface ITaggedDataFactory {
    ITaggedData Create(short tag, byte[] data, int offset, int count);
  }

  /// <summary>
  /// Members take implicit values from 0, Initialising, to 5, Complete, so inserting or reordering
  /// members shifts the numbers of every later one.
  /// </summary>
  public enum TestOperation {
    Initialising,
    EntryHeader,
    EntryData,
    EntryComplete,
    MiscellaneousTests,
    Complete,
  }

  public enum TestStrategy {
    FindFirstError,
    FindAllErrors
  }

  public enum UseZip64 {
    Off,
    On,
    Dynamic,
  }

  public delegate void ZipTestResultHandler(TestStatus status, string message);
}

namespace ICSharpCode.SharpZipLib.Zip.Compression {
  public enum DeflateStrategy {
    Default = 0,
    Filtered = 1,
    HuffmanOnly = 2
  }
}
