// Stand-in for Microsoft's J# runtime (vjslib.dll), which no registry serves: only the members of
// java.io and java.util.zip that CoreLib calls, with Java's meanings (read gives -1 at the end,
// closing twice is harmless). The zip work is handed to the framework's System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace java.io
{
    /// <summary>
    /// Reads the bytes of a file.
    /// </summary>
    public class FileInputStream
    {
        internal Stream m_stream;

        public FileInputStream(string name)
        {
            m_stream = new FileStream(name, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Reads up to len bytes into b at off; returns the count read, or -1 at the end of the file.
        /// </summary>
        public int read(sbyte[] b, int off, int len)
        {
            return SignedBytes.Read(m_stream, b, off, len);
        }

        public void close()
        {
            m_stream.Dispose();
        }
    }

    /// <summary>
    /// Writes bytes to a file, from its start or appended to its end.
    /// </summary>
    public class FileOutputStream
    {
        internal Stream m_stream;

        public FileOutputStream(string name, bool append)
        {
            m_stream = new FileStream(name, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }

        public void write(sbyte[] b, int off, int len)
        {
            SignedBytes.Write(m_stream, b, off, len);
        }

        public void close()
        {
            m_stream.Dispose();
        }
    }

    /// <summary>
    /// Copies Java's signed bytes to and from the framework's streams.
    /// </summary>
    internal static class SignedBytes
    {
        internal static int Read(Stream stream, sbyte[] b, int off, int len)
        {
            if (len == 0)
            {
                return 0;
            }
            byte[] buffer = new byte[len];
            int count = stream.Read(buffer, 0, len);
            if (count == 0)
            {
                return -1;
            }
            Buffer.BlockCopy(buffer, 0, b, off, count);
            return count;
        }

        internal static void Write(Stream stream, sbyte[] b, int off, int len)
        {
            byte[] buffer = new byte[len];
            Buffer.BlockCopy(b, off, buffer, 0, len);
            stream.Write(buffer, 0, len);
        }
    }
}

namespace java.util.zip
{
    /// <summary>
    /// One entry of a zip archive; a name that ends with '/' is a directory.
    /// </summary>
    public class ZipEntry
    {
        private string m_name;

        public ZipEntry(string name)
        {
            m_name = name;
        }

        public string getName()
        {
            return m_name;
        }

        public bool isDirectory()
        {
            return m_name.EndsWith("/");
        }
    }

    /// <summary>
    /// Thrown where a file is not a readable zip archive.
    /// </summary>
    public class ZipException : Exception
    {
        public ZipException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Reads the entries of a zip archive in order, and the bytes of the current entry.
    /// </summary>
    public class ZipInputStream
    {
        private java.io.FileInputStream m_in;
        private ZipArchive m_archive;
        private int m_next;
        private Stream m_entryStream;

        public ZipInputStream(java.io.FileInputStream input)
        {
            m_in = input;
        }

        /// <summary>
        /// Moves to the next entry and returns it, or null after the last.
        /// </summary>
        public ZipEntry getNextEntry()
        {
            try
            {
                if (m_archive == null)
                {
                    m_archive = new ZipArchive(m_in.m_stream, ZipArchiveMode.Read, true);
                }
                CloseEntry();
                if (m_next >= m_archive.Entries.Count)
                {
                    return null;
                }
                ZipArchiveEntry entry = m_archive.Entries[m_next++];
                m_entryStream = entry.Open();
                return new ZipEntry(entry.FullName);
            }
            catch (InvalidDataException e)
            {
                throw new ZipException(e.Message, e);
            }
        }

        /// <summary>
        /// Reads up to len bytes of the current entry; returns -1 at the end of the entry.
        /// </summary>
        public int read(sbyte[] b, int off, int len)
        {
            return java.io.SignedBytes.Read(m_entryStream, b, off, len);
        }

        /// <summary>
        /// Closes the archive and the file under it.
        /// </summary>
        public void close()
        {
            CloseEntry();
            if (m_archive != null)
            {
                m_archive.Dispose();
            }
            m_in.close();
        }

        private void CloseEntry()
        {
            if (m_entryStream != null)
            {
                m_entryStream.Dispose();
            }
        }
    }

    /// <summary>
    /// Writes a zip archive, one entry after another.
    /// </summary>
    public class ZipOutputStream
    {
        private java.io.FileOutputStream m_out;
        private ZipArchive m_archive;
        private Stream m_entryStream;

        public ZipOutputStream(java.io.FileOutputStream output)
        {
            m_out = output;
            m_archive = new ZipArchive(output.m_stream, ZipArchiveMode.Create, true);
        }

        /// <summary>
        /// Ends the current entry and starts the given one; later writes go into it.
        /// </summary>
        public void putNextEntry(ZipEntry entry)
        {
            CloseEntry();
            m_entryStream = m_archive.CreateEntry(entry.getName()).Open();
        }

        public void write(sbyte[] b, int off, int len)
        {
            java.io.SignedBytes.Write(m_entryStream, b, off, len);
        }

        /// <summary>
        /// Finishes the archive and closes the file under it.
        /// </summary>
        public void close()
        {
            CloseEntry();
            m_archive.Dispose();
            m_out.close();
        }

        private void CloseEntry()
        {
            if (m_entryStream != null)
            {
                m_entryStream.Dispose();
            }
        }
    }
}
