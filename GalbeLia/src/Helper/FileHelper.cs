/*
 * Copies a directory tree into a destination folder. It recreates the subfolders first and then
 * copies the files, with optional skip lists for folder paths and file names.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;

namespace GalbeLia.Helper
{
    public static class FileHelper
    {
        public static void CopyAllFiles(string sourcePath, string destinationPath, string[] excludedFolders = null, string[] excludedFiles = null, bool overwrite = true)
        {
            Directory.CreateDirectory(destinationPath);
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                // A folder is skipped when its full source path starts with any excludedFolders
                // entry, compared case-sensitively, so entries have to be full paths under
                // sourcePath.
                if (excludedFolders == null || excludedFolders.FirstOrDefault(x => dirPath.StartsWith(x, false, CultureInfo.InvariantCulture)) == null)
                    Directory.CreateDirectory(destinationPath + dirPath.Substring(sourcePath.Length));
            }

            foreach (var path in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                // A file is skipped when its destination folder wasn't created, for example one
                // under an excluded folder, unless that folder already exists in the destination.
                if (!Directory.Exists(Path.GetDirectoryName(path.Replace(sourcePath, destinationPath))))
                    continue;
                // excludedFiles is matched case-sensitively against the bare file name after the
                // last backslash.
                if (excludedFiles == null || !excludedFiles.Contains(path.Split('\\').Last()))
                    File.Copy(path, path.Replace(sourcePath, destinationPath), overwrite);
            }
        }
    }
}
