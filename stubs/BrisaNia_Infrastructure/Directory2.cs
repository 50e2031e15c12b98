// Stand-in for the maker's BrisaNia_Infrastructure library, which is not available: a small working replacement with only the members this product calls.
namespace System.IO
{
    public static class Directory2
    {
        /// <summary>Copies the directory tree into the target directory, creating it when missing.</summary>
        public static void CopyDirectory(string sourceDirectory, string targetDirectory, bool overwrite)
        {
            Directory.CreateDirectory(targetDirectory);
            foreach (var file in Directory.GetFiles(sourceDirectory))
            {
                File.Copy(file, Path.Combine(targetDirectory, Path.GetFileName(file)), overwrite);
            }
            foreach (var directory in Directory.GetDirectories(sourceDirectory))
            {
                CopyDirectory(directory, Path.Combine(targetDirectory, Path.GetFileName(directory)), overwrite);
            }
        }

        /// <summary>Deletes the directory tree, read-only files included.</summary>
        public static void DeleteDirectory(string path)
        {
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(path, true);
        }
    }
}
