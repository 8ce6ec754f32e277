/*
 * Static helpers that find the running program's folder, copy and clear directory trees, download
 * text over HTTP, compute relative paths and build zip archives. CopyDirectory and DeleteDirectory
 * recurse over file system entries, and CopyDirectory calls DeleteDirectory to empty a target that
 * already exists. The ZipFiles overloads that take dictionaries write each stream to a temporary
 * folder with CopyStream. They then pass those files to ZipFile and remove the folder with
 * DeleteDirectory.
 */
using System;
using System.Collections.Generic;

using System.Net;
using System.IO;
using System.Collections.Specialized;
using System.Xml.Serialization;

using System.Reflection;
using System.Security.Permissions;

using DomainModel.Core.Common.Utility.Zip;

using System.Web;

namespace DomainModel.Core.Common.Utility
{
    public static class FileAndPathFunctions
    {

        /// <summary>
        /// Returns the folder of the entry assembly, or of this assembly when there is no entry
        /// assembly. Both branches add a trailing backslash if it is missing.
        /// </summary>
        public static string GetExecutingPath()
        {
            var exeAssembly = Assembly.GetEntryAssembly();
            if (exeAssembly == null)
            {
                exeAssembly = Assembly.GetExecutingAssembly();
                var path = exeAssembly.CodeBase;
                path = new Uri(path).LocalPath;
                path = path.Replace("/", "\\");
                // Cutting at the last backslash drops the file name and its separator, so
                // C:\app\bin\lib.dll becomes C:\app\bin and the next line adds the backslash back.
                path = path.Substring(0, path.LastIndexOf("\\"));
                return path.EndsWith("\\") ? path : string.Format("{0}\\", path);
            }
            else
            {
                string sPath = exeAssembly.Location;
                sPath = Path.GetDirectoryName(sPath);
                return sPath.EndsWith("\\") ? sPath : string.Format("{0}\\", sPath);
            }
        }

        /// <summary>
        /// Copies src into dst recursively and overwrites files of the same name. A trailing
        /// separator is added to dst so child names can be appended directly.
        /// </summary>
        public static void CopyDirectory(string src, string dst)
        {

            if (dst[dst.Length - 1] != Path.DirectorySeparatorChar)
                dst += Path.DirectorySeparatorChar;
            // A missing dst is created. An existing one goes to DeleteDirectory without
            // removeEntirely, which deletes its files at every depth but keeps its subfolders
            // before the copy begins.
            if (!Directory.Exists(dst))
                Directory.CreateDirectory(dst);
            else DeleteDirectory(dst);
            String[] fileSystemEntries = Directory.GetFileSystemEntries(src);

            foreach (string item in fileSystemEntries)
            {
                if (Directory.Exists(item))
                    CopyDirectory(item, dst + Path.GetFileName(item));
                else
                    File.Copy(item, dst + Path.GetFileName(item), true);
            }
        }

        public static void DeleteDirectory(string directory)
        {
            DeleteDirectory(directory, false);
        }

        /// <summary>
        /// Walks the tree depth first and returns at once if the directory does not exist. Files
        /// are set to Normal attributes before deletion so read-only files can be removed. Folders
        /// are deleted only when removeEntirely is true, after their contents are gone.
        /// </summary>
        public static void DeleteDirectory(string directory, bool removeEntirely)
        {
            if (!Directory.Exists(directory)) return;
            string[] fileSystemEntries = Directory.GetFileSystemEntries(directory);

            foreach (string item in fileSystemEntries)
            {
                if (Directory.Exists(item))
                    DeleteDirectory(item, removeEntirely);
                else
                {
                    File.SetAttributes(item, FileAttributes.Normal);
                    File.Delete(item);
                }
            }

            if (removeEntirely)
                Directory.Delete(directory);
        }

        public static string LoadFileFromUrl(string url)
        {
            // Reads the whole response body as one string. The finally block closes the response
            // and the reader even if reading throws.
            WebRequest wr = WebRequest.Create(url);
            wr.Timeout = 15000;  // default to only 15 seconds
            WebResponse ws = wr.GetResponse();

            StreamReader sr = new StreamReader(ws.GetResponseStream());
            try
            {
                return sr.ReadToEnd();
            }
            finally
            {
                ws.Close();
                sr.Close();
            }
        }

        /// <summary>
        /// Splits both paths on the separator and compares segments case-insensitively. Example:
        /// from C:\a\b to C:\a\c\d.txt shares segments 0 and 1, adds one .. for b, then adds c and
        /// d.txt, giving ..\c\d.txt.
        /// </summary>
        public static string RelativePathTo(string fromDirectory, string toPath)
        {
            if (string.IsNullOrEmpty(fromDirectory))
                throw new ArgumentNullException("fromDirectory");

            if (string.IsNullOrEmpty(toPath))
                throw new ArgumentNullException("toPath");

            bool isRooted = (Path.IsPathRooted(fromDirectory) && Path.IsPathRooted(toPath));

            if (isRooted)
            {
                // Rooted paths on different roots, such as C:\ and D:\, have no relative form, so
                // toPath comes back unchanged.
                bool isDifferentRoot = (string.Compare(Path.GetPathRoot(fromDirectory), Path.GetPathRoot(toPath),
                                                       true) != 0);
                if (isDifferentRoot)
                    return toPath;
            }

            var relativePath = new StringCollection();
            string[] fromDirectories = fromDirectory.Split(Path.DirectorySeparatorChar);
            string[] toDirectories = toPath.Split(Path.DirectorySeparatorChar);
            int length = Math.Min(fromDirectories.Length, toDirectories.Length);

            int lastCommonRoot = -1;

            // find common root
            for (int x = 0; x < length; x++)
            {
                if (string.Compare(fromDirectories[x], toDirectories[x], true) != 0)
                    break;

                lastCommonRoot = x;
            }
            // When not even the first segment matches there is no relative path, so toPath is
            // returned as given.
            if (lastCommonRoot == -1)
                return toPath;

            // add relative folders in from path
            for (int x = lastCommonRoot + 1; x < fromDirectories.Length; x++)
                if (fromDirectories[x].Length > 0)
                    relativePath.Add("..");

            // add to folders to path
            for (int x = lastCommonRoot + 1; x < toDirectories.Length; x++)
                relativePath.Add(toDirectories[x]);

            // create relative path
            var relativeParts = new string[relativePath.Count];
            // The .. entries come first, one for each non-empty remaining segment of
            // fromDirectory. A trailing separator, as in C:\a\b\, therefore adds no extra ..
            // entry.
            relativePath.CopyTo(relativeParts, 0);
            return string.Join(Path.DirectorySeparatorChar.ToString(), relativeParts);
        }

        /// <summary>
        /// Adds each listed file in list order and saves the archive to fileNameToCreate. The next
        /// overload does the same into a stream supplied by the caller.
        /// </summary>
        public static void ZipFiles(List<string> files, string fileNameToCreate)
        {
            using (ZipFile zipFile = new ZipFile(fileNameToCreate))
            {
                zipFile.UseFullyQualifiedPaths = false;

                foreach (string file in files)
                {
                    zipFile.AddFile(file);
                }

                zipFile.Save();
            }
        }

        public static void ZipFiles(List<string> files, Stream stream)
        {
            using (ZipFile zipFile = new ZipFile(stream))
            {
                zipFile.UseFullyQualifiedPaths = false;

                foreach (string file in files)
                {
                    zipFile.AddFile(file);
                }

                zipFile.Save();
            }
        }

        /// <summary>
        /// Each dictionary key becomes a file name inside a new temporary folder, so each key must
        /// be a valid file name. The folder is removed with DeleteDirectory(path, true) after the
        /// archive is saved to outputStream.
        /// </summary>
        public static void ZipFiles(Dictionary<string, Stream> fileContents, Stream outputStream)
        {
            var fileNames = new List<string>();
            string path = Path.GetTempPath() + Path.GetRandomFileName();

            // Create directory for storing generated files
            Directory.CreateDirectory(path);

            // Copy all contents out to temporary files.
            foreach (var fileName in fileContents.Keys)
            {
                string file = path + "\\" + fileName;
                using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    var inputStream = fileContents[fileName];
                    // Rewinding to position 0 archives the whole stream even if the caller has
                    // already read or written it, so each input stream must support seeking.
                    inputStream.Position = 0;
                    CopyStream(inputStream, stream);
                    stream.Flush();
                    stream.Close();
                    fileNames.Add(file);
                }
            }

            // Create zip file using the zip library
            using (ZipFile zipFile = new ZipFile(outputStream))
            {
                zipFile.UseFullyQualifiedPaths = false;

                foreach (string file in fileNames)
                {
                    zipFile.AddFile(file);
                }

                zipFile.Save();
            }

            DeleteDirectory(path, true); // Remove directory after copy is complete
        }

        /// <summary>
        /// Follows the same steps as the stream overload above, but saves the archive to
        /// fileNameToCreate.
        /// </summary>
        public static void ZipFiles(Dictionary<string, Stream> fileContents, string fileNameToCreate)
        {
            var fileNames = new List<string>();
            string path = Path.GetTempPath() + Path.GetRandomFileName();

            // Create directory for storing generated files
            Directory.CreateDirectory(path);

            // Copy all contents out to temporary files.
            foreach (var fileName in fileContents.Keys)
            {
                string file = path + "\\" + fileName;
                using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    var inputStream = fileContents[fileName];
                    inputStream.Position = 0;
                    CopyStream(inputStream, stream);
                    stream.Flush();
                    stream.Close();
                    fileNames.Add(file);
                }
            }

            // Create zip file using the zip library
            using (ZipFile zipFile = new ZipFile(fileNameToCreate))
            {
                zipFile.UseFullyQualifiedPaths = false;

                foreach (string file in fileNames)
                {
                    zipFile.AddFile(file);
                }

                zipFile.Save();
            }

            DeleteDirectory(path, true); // Remove directory after copy is complete
        }

        /// <summary>
        /// Copies in 32 KB chunks until Read returns zero, and leaves both streams open.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[32768];
            while (true)
            {
                int read = input.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                    return;
                output.Write(buffer, 0, read);
            }
        }

    }
}
