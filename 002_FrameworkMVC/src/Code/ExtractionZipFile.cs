/*
 * Extracts every file entry of a zip archive into a destination folder with SharpZipLib,
 * recreating each entry's subfolders and copying its data in 4096-byte chunks. Directory entries
 * and any entry whose resolved path lies outside the destination folder are skipped without error.
 * An existing file at an entry's path is overwritten by File.Create.
 */
namespace FrameworkMVC.Code
{
    using System;
    using System.IO;
    using ICSharpCode.SharpZipLib.Core;
    using ICSharpCode.SharpZipLib.Zip;

    public class ExtractionZipFile
    {
        public static void ExtractZipFile(string archiveFilenameIn, string outFolder)
        {
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(archiveFilenameIn);
                zf = new ZipFile(fs);
                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        // Ignore directories
                        continue;
                    }
                    string entryFileName = zipEntry.Name;
                    
                    byte[] buffer = new byte[4096];
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    string fullZipToPath = Path.Combine(outFolder, entryFileName);
                    // The trailing separator keeps sibling folders from passing the prefix test:
                    // with outFolder C:\data\out and entry ..\out2\a.txt the full path
                    // C:\data\out2\a.txt does not start with C:\data\out\ and the entry is
                    // skipped.
                    string pastaDestino = Path.GetFullPath(outFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!Path.GetFullPath(fullZipToPath).StartsWith(pastaDestino, StringComparison.OrdinalIgnoreCase))
                        continue;

                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    // Empty only when the combined path has no parent part, as when outFolder is
                    // empty and the entry sits at the archive root.
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    // Unzip file in buffered chunks.
                    // The "using" will close the stream even if an exception occurs.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                        streamWriter.Close();
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
        }
    }
}
