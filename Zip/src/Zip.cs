/*
 * Copies files into and out of System.IO.Packaging packages. ZipFiles walks a folder tree and
 * ZipFile takes one file; each builds a part URI from the file's folder and name, replaces any
 * part with that URI, and streams the bytes in with maximum compression. Unzip reverses this by
 * splitting each part URI with UriArg and mapping it under the target folder, refusing any part
 * that lands outside it. Every method takes the same static lock, so calls through this class
 * never overlap, and the helpers re-enter it on the calling thread.
 */
using System;
using System.IO;
using System.IO.Packaging;

namespace Zip
{
    public static class Zip
    {
        public static object __locker = new object();

        /// <summary>
        /// Zip files from a folder to the */&lt;rootUri&gt;/directory*/fileName* part which would occupy the package.
        /// </summary>
        /// <param name="sourceFolderName">The source folder name.</param>
        /// <param name="zipFileName">The target zip file name.</param>
        /// <param name="rootUri">Root uri within the container. If null or empty, the file will be added to the root.</param>
        public static void ZipFiles(string sourceFolderName, string zipFileName, string rootUri = null)
        {
            lock (__locker)
            {
                // Create the Package
                using (Package package = Package.Open(zipFileName, FileMode.OpenOrCreate))
                {
                    // Recurses into every subfolder, so nested files keep their relative folders
                    // in the part URI.
                    string[] files = Directory.GetFiles(sourceFolderName, "*", SearchOption.AllDirectories);
                    foreach (string file in files)
                    {
                        // Don't zip the zip file
                        if (zipFileName == file) continue;

                        string directoryName = Path.GetDirectoryName(file);

                        // Create unified Uri
                        string uriPart = directoryName.Length > sourceFolderName.Length ? directoryName.Substring(sourceFolderName.Length) : String.Empty;
                        // The folder path past the source root becomes the URI folder: with source
                        // C:\src and file C:\src\a\b\x.txt, the suffix \a\b turns into a/b, and a
                        // file directly in the source folder gets an empty folder.
                        uriPart = uriPart.Replace("\\", "/").Trim('/');

                        // Add rootUri, if there's an root
                        if (!String.IsNullOrEmpty(rootUri))
                        {
                            // With rootUri r this gives r/a/b, or just r when the folder part was
                            // empty.
                            uriPart = String.Format("{0}/{1}", rootUri, uriPart).Trim('/');
                        }

                        // CreatePartUri turns the relative a/b/x.txt into the absolute part URI
                        // /a/b/x.txt.
                        Uri uri = PackUriHelper.CreatePartUri(new Uri(String.Format("{0}/{1}", uriPart, Path.GetFileName(file)), UriKind.Relative));

                        // CreatePart rejects a URI that already exists, so the old part is removed
                        // first and the file replaces it.
                        if (package.PartExists(uri)) package.DeletePart(uri);
                        PackagePart part = package.CreatePart(uri, getMediaTypeName(file), CompressionOption.Maximum);

                        using (FileStream fileStream = File.OpenRead(file))
                        {
                            copyStream(fileStream, part.GetStream());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zip a file to the */uriPart/fileName* part which would occupy the package.
        /// </summary>
        /// <param name="sourceFileName">The source file name.</param>
        /// <param name="zipFileName">The target zip file name.</param>
        /// <param name="uriPart">Part in the form /part/subpart/fileName.</param>
        public static void ZipFile(string sourceFileName, string zipFileName, string uriPart)
        {
            lock (__locker)
            {
                using (Package package = Package.Open(zipFileName, FileMode.OpenOrCreate))
                {
                    // uriPart is the folder only, since the source file name is appended: docs
                    // with C:\in\a.txt gives /docs/a.txt, and a null uriPart gives /a.txt.
                    Uri uri = PackUriHelper.CreatePartUri(new Uri(String.Format("{0}/{1}", uriPart, Path.GetFileName(sourceFileName)), UriKind.Relative));

                    if (package.PartExists(uri)) package.DeletePart(uri);
                    PackagePart part = package.CreatePart(uri, getMediaTypeName(sourceFileName), CompressionOption.Maximum);

                    using (FileStream fileStream = File.OpenRead(sourceFileName))
                    {
                        copyStream(fileStream, part.GetStream());
                    }
                }
            }
        }

        public static void Unzip(string zipFileName, string targetFolderName)
        {
            lock (__locker)
            {
                if (!Directory.Exists(targetFolderName)) Directory.CreateDirectory(targetFolderName);

                string targetRoot = Path.GetFullPath(targetFolderName);
                // The trailing separator keeps the prefix check below from accepting a sibling
                // such as C:\out2 when the target is C:\out.
                if (!targetRoot.EndsWith(Path.DirectorySeparatorChar.ToString())) targetRoot += Path.DirectorySeparatorChar;

                // FileMode.Open requires the package file to exist already.
                using (Package package = Package.Open(zipFileName, FileMode.Open))
                {
                    PackagePartCollection parts = package.GetParts();

                    foreach (PackagePart part in parts)
                    {
                        // Part URIs are escaped, so a name stored as a%20b.txt becomes a b.txt
                        // before it is used as a file name.
                        string uri = Uri.UnescapeDataString(part.Uri.ToString());
                        UriArg arg = UriArg.Parse(uri);

                        string currentTargetFolderName = targetFolderName;

                        // For /docs/sub/a.txt the folder /docs/sub becomes docs\sub under the
                        // target folder.
                        if (!String.IsNullOrEmpty(arg.UriPart))
                            currentTargetFolderName = Path.Combine(currentTargetFolderName, arg.UriPart.Trim('/').Replace("/", "\\"));

                        // GetFullPath collapses any .. segments, so the check below sees where the
                        // file would really land.
                        string fileName = Path.GetFullPath(Path.Combine(currentTargetFolderName, arg.FileName));

                        // Extraction stops at the first such part, and parts written before it
                        // stay on disk.
                        if (!fileName.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                            throw new IOException(String.Format("Part '{0}' resolves to a path outside of the target folder.", uri));

                        if (!Directory.Exists(Path.GetDirectoryName(fileName))) Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                        // File.OpenWrite does not truncate, so without this delete a shorter part
                        // would leave the old file's trailing bytes.
                        if (File.Exists(fileName)) File.Delete(fileName);

                        using (FileStream fileStream = File.OpenWrite(fileName))
                        {
                            copyStream(part.GetStream(), fileStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0; closing either stream is left to the
        /// callers.
        /// </summary>
        private static void copyStream(Stream source, Stream target)
        {
            lock (__locker)
            {
                const int bufSize = 0x1000;
                byte[] buf = new byte[bufSize];
                int bytesRead = 0;
                while ((bytesRead = source.Read(buf, 0, bufSize)) > 0) target.Write(buf, 0, bytesRead);
            }
        }

        /// <summary>
        /// Maps the extension case-insensitively to a media type for the new part; a missing or
        /// unlisted extension falls back to application/octet-stream.
        /// </summary>
        private static string getMediaTypeName(string fileName)
        {
            lock (__locker)
            {
                switch (Path.GetExtension(fileName).ToLower())
                {
                    case ".png":
                    case ".jpeg":
                    case ".jpg":
                        return "image/jpeg";
                    case ".gif":
                        return "image/gif";
                    case ".tif":
                    case ".tiff":
                        return "image/tiff";
                    case ".htm":
                    case ".html":
                    case ".xhtml":
                        return "text/html";
                    case ".txt":
                    case ".bat":
                    case ".cmd":
                    case ".log":
                        return "text/plain";
                    case ".xml":
                        return "text/xml";
                    case ".dll":
                    case ".pdb":
                    case ".msi":
                    case ".com":
                    case ".exe":
                        return "application/octet-stream";
                    case ".pdf":
                        return "application/pdf";
                    case ".rtf":
                        return "application/rtf";
                    case ".zip":
                    case ".rar":
                    case ".arj":
                        return "application/zip";
                    default:
                        return "application/octet-stream";
                }
            }
        }
    }
}
