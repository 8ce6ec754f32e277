/*
 * Collects file paths and, on Save, writes them into a new zip archive. The archive goes either to
 * a file created at the given path or to a caller's stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace DomainModel.Core.Common.Utility.Zip
{
    /// <summary>
    /// A zip archive written to a file or a stream on Save.
    /// </summary>
    public sealed class ZipFile : IDisposable
    {
        private readonly string m_path;
        private readonly Stream m_stream;
        private readonly List<string> m_files = new List<string>();

        public ZipFile(string path)
        {
            m_path = path;
        }

        public ZipFile(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// When false, an entry is named by the file's name alone; when true, by its full path.
        /// </summary>
        public bool UseFullyQualifiedPaths { get; set; }

        public void AddFile(string fileName)
        {
            m_files.Add(fileName);
        }

        public void Save()
        {
            // With a path, the file is created or overwritten and then disposed below; a caller's
            // stream is written to and left open.
            Stream output = m_stream ?? new FileStream(m_path, FileMode.Create, FileAccess.Write);
            try
            {
                using (ZipArchive archive = new ZipArchive(output, ZipArchiveMode.Create, true))
                {
                    foreach (string file in m_files)
                    {
                        // Full-path names drop leading separators, so /tmp/a.txt becomes
                        // tmp/a.txt; otherwise only a.txt is kept, and two files with the same
                        // name give two entries of that name.
                        string entryName = UseFullyQualifiedPaths ? Path.GetFullPath(file).TrimStart('/', '\\') : Path.GetFileName(file);
                        using (Stream entry = archive.CreateEntry(entryName).Open())
                        using (Stream input = File.OpenRead(file))
                        {
                            input.CopyTo(entry);
                        }
                    }
                }
            }
            finally
            {
                if (m_stream == null)
                {
                    output.Dispose();
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
