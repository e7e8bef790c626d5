using System;
using System.Collections;

using java.util.zip;

namespace CoreLib
{
    /// <summary>
    /// Collects file paths and writes them into one zip archive at m_path, with entry names made
    /// relative to the folder the files share.
    /// </summary>
    public class ZipWriter
    {
        private string m_path;
        private string m_basePath;
        private ArrayList m_filePaths;

        public ZipWriter(string path)
        {
            m_path = path;
            m_filePaths = new ArrayList();
        }

        public ArrayList Files
        {
            get { return m_filePaths; }
            set { m_filePaths = value; }
        }

        /// <summary>
        /// Appends the matches to any files already listed, so a path listed twice gives two
        /// entries with the same name.
        /// </summary>
        public void AddDirectory(string path, string pattern)
        {
            ArrayList files = FileUtils.ListFiles(path, pattern);
            foreach (string file in files)
                m_filePaths.Add(file);
        }

        public bool Save()
        {
            java.io.FileOutputStream outStream = new java.io.FileOutputStream(m_path, false);
            ZipOutputStream zoutStream = new ZipOutputStream(outStream);
            
            // Must run before ConvertPath, which reads m_basePath and fails while it is still
            // null.
            DetermineBasePath();

            foreach (string file in m_filePaths)
            {
                ZipEntry zentry = new ZipEntry(ConvertPath(FileUtils.FormatPath(file)));
                zoutStream.putNextEntry(zentry);

                System.IO.FileStream fileStream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // The byte count is taken up front and drives the copy loop below, which ends once
                // that many bytes are read, or earlier where the file has shrunk since.
                Int32 length = (int)fileStream.Length;
                fileStream.Close();

                java.io.FileInputStream inStream = new java.io.FileInputStream(file);
                sbyte[] buffer = new sbyte[1024];
                int bytesRead;
                while (length > 0 && (bytesRead = inStream.read(buffer, 0, buffer.Length)) > 0)
                {
                    zoutStream.write(buffer, 0, bytesRead);
                    length -= bytesRead;
                }

                inStream.close();
            }
            zoutStream.close();
            outStream.close();

            return true;
        }

        /// <summary>
        /// This method will determine what subdirectory of all the files in the data structure is in and use that as the base directory for the zip archive.
        /// </summary>
        private void DetermineBasePath()
        {
            // Keeps m_basePath as a leading prefix of every file's folder, so it only ever gets
            // shorter. For example, C:\a\b\x.txt and C:\a\c\y.txt give C:\a. Paths are taken
            // with '\' separators, as FileUtils.FormatPath gives them on any host, and matched
            // by whole folder names, so C:\a\b is not taken as part of C:\a\bc.
            foreach (string file in m_filePaths)
            {
                string path = FileUtils.FormatPath(file);
                int lastIndex = path.LastIndexOf("\\");
                string directory = (lastIndex >= 0) ? path.Substring(0, lastIndex) : "";
                if (m_basePath == null)
                {
                    m_basePath = directory;
                }
                else if ((directory + "\\").IndexOf(m_basePath + "\\") == 0)
                {
                    // the path is still part of the longest common sub-directory
                    continue;
                }
                else
                {
                    // work back the tree until the path is part of the basePath
                    while (m_basePath.Length > 0)
                    {
                        lastIndex = m_basePath.LastIndexOf("\\");
                        m_basePath = (lastIndex >= 0) ? m_basePath.Substring(0, lastIndex) : "";
                        if ((directory + "\\").IndexOf(m_basePath + "\\") == 0) break;
                    }
                    // Once the shared part is empty it cannot grow again, so the rest of the files
                    // are skipped.
                    if (m_basePath.Length == 0) break;
                }
            }
        }

        private string ConvertPath(string inputPath)
        {
            string path = inputPath;
            // With no shared folder, only the drive letter is dropped, so the entry keeps the full
            // folder path.
            if (m_basePath.Length == 0)
            {
                // get rid of the drive specification, it is too long for the zip path
                int lastIndex = path.IndexOf(":");
                path = (lastIndex >= 0) ? path.Substring(lastIndex + 1) : path;
            }
            else
            {
                path = path.Substring(m_basePath.Length);
            }
            // Zip entry names use forward slashes and have no leading separator.
            if (path[0] == '\\') path = path.Substring(1);
            return path.Replace("\\", "/");
        }
    }
}
