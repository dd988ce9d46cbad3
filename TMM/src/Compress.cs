/*
 * Writes a list of files into one zip archive using SharpZipLib. The constructor stores the list
 * and the target; Zip creates or overwrites the target, adds one entry per existing file, and
 * reports success as a bool, logging any exception instead of throwing it. Files that do not exist
 * are skipped without notice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace TMM
{
    public class Compress
    {
        private List<FileInfo> _files;
        private FileInfo _zipFile;

        public Compress(List<FileInfo> files, FileInfo zipFile)
        {
            _files = files;
            _zipFile = zipFile;
        }

        public bool Zip()
        {
            try
            {
                using (ZipOutputStream os = new ZipOutputStream(File.Create(_zipFile.FullName, BUFFER)))
                {
                    byte[] data = new byte[BUFFER];
                    for (int i = 0; i< _files.Count; i++)
                    {
                        FileInfo file = _files[i];
                        if (file.Exists)
                        {
                            // The length is read before opening so the copy loop can stop once
                            // that many bytes have been written; an empty file writes nothing and
                            // stops on the first pass.
                            long size = file.Length;
                            using (FileStream fileStream = File.OpenRead(file.FullName))
                            {
                                // Only the bare file name is used, so entries carry no folder
                                // path.
                                ZipEntry entry = new ZipEntry(file.Name);
                                os.PutNextEntry(entry);

                                int numBytes;
                                while ((numBytes = fileStream.Read(data, 0, BUFFER)) != -1)
                                {
                                    os.Write(data, 0, numBytes);
                                    if ((size -= numBytes) <= 0)
                                        break;
                                }
                            }
                        }
                    }
                }
                return true;
            }catch(Exception e)
            {
                LOG.E("", e);
                return false;
            }
        }

        /// <summary>
        /// Size in bytes of both the file-creation buffer and each copy chunk.
        /// </summary>
        private static int BUFFER = 2048;
    }
}
