using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace PSConnector.Utils
{
    /// <summary>
    /// Zip and unzip through SharpZipLib. An empty password means none.
    /// </summary>
    public static class ZipUtil
    {
        /// <summary>
        /// Writes the files, each under its own name, into a new zip; true when it was written.
        /// </summary>
        public static bool ZipFiles(string[] files, string zipPath, string password)
        {
            var entries = new List<KeyValuePair<string, string>>();
            foreach (string file in files)
            {
                entries.Add(new KeyValuePair<string, string>(file, Path.GetFileName(file)));
            }
            return WriteZip(entries, zipPath, password);
        }

        /// <summary>
        /// Writes the whole folder, its subfolders included, into a new zip; true when it was written.
        /// </summary>
        public static bool ZipFiles(string folder, string zipPath, string password)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var entries = new List<KeyValuePair<string, string>>();
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                entries.Add(new KeyValuePair<string, string>(file, ZipEntry.CleanName(file.Substring(root.Length))));
            }
            return WriteZip(entries, zipPath, password);
        }

        /// <summary>
        /// Extracts every entry under extractDir and adds each extracted file's path to files. An
        /// existing file is replaced only when overwrite is set; the zip is deleted afterwards when
        /// deleteZipFile is set.
        /// </summary>
        public static bool UnZipFiles(string zipPath, string extractDir, string password, bool deleteZipFile, bool overwrite, ref List<string> files)
        {
            try
            {
                using (ZipFile zip = new ZipFile(zipPath))
                {
                    if (!String.IsNullOrEmpty(password))
                        zip.Password = password;

                    foreach (ZipEntry entry in zip)
                    {
                        if (!entry.IsFile)
                            continue;

                        string target = Path.GetFullPath(Path.Combine(extractDir, entry.Name));
                        if (File.Exists(target) && !overwrite)
                            continue;

                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream input = zip.GetInputStream(entry))
                        using (FileStream output = File.Create(target))
                        {
                            input.CopyTo(output);
                        }
                        files.Add(target);
                    }
                }

                if (deleteZipFile)
                    File.Delete(zipPath);

                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool WriteZip(List<KeyValuePair<string, string>> entries, string zipPath, string password)
        {
            try
            {
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipPath)))
                {
                    if (!String.IsNullOrEmpty(password))
                        zip.Password = password;

                    foreach (var entry in entries)
                    {
                        zip.PutNextEntry(new ZipEntry(entry.Value) { DateTime = File.GetLastWriteTime(entry.Key) });
                        using (FileStream input = File.OpenRead(entry.Key))
                        {
                            input.CopyTo(zip);
                        }
                        zip.CloseEntry();
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
