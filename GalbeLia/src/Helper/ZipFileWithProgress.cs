/*
 * Zips a folder and unzips an archive while reporting progress as a fraction of total bytes, from
 * 0 to 1. Both wrap one side of the copy in StreamWithProgress. It forwards every call to an inner
 * stream and reports the bytes read or written to a BasicProgress. That handler adds them to a
 * running total kept across all files of the archive.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace GalbeLia.Helper
{
    public static class ZipFileWithProgress
    {
        public static void CreateFromDirectory(string sourceDirectoryName, string destinationArchiveFileName, Action<double> progress)
        {
            // A full path makes the Substring below cut exactly the source prefix, leaving entry
            // names relative to the folder. Only files become entries, so empty folders aren't
            // stored.
            sourceDirectoryName = Path.GetFullPath(sourceDirectoryName);

            var directoryContent = new DirectoryInfo(sourceDirectoryName).GetFiles("*", SearchOption.AllDirectories);
            // Sum of uncompressed file sizes; currentBytes grows with each read, so 300 bytes read
            // out of 1200 reports 0.25.
            var totalBytes = directoryContent.Sum(f => f.Length);
            long currentBytes = 0;
            using (var archive = ZipFile.Open(destinationArchiveFileName, ZipArchiveMode.Create))
            {
                foreach (var file in directoryContent)
                {
                    var entryName = file.FullName.Substring(sourceDirectoryName.Length).TrimStart(Path.DirectorySeparatorChar);
                    var entry = archive.CreateEntry(entryName);
                    entry.LastWriteTime = file.LastWriteTime;
                    using (var sourceStream = File.Open(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var destinationStream = entry.Open())
                    {
                        // Progress is counted on reads from the source file; the end-of-file read
                        // reports 0 and leaves the total unchanged.
                        var stream = new StreamWithProgress(sourceStream, new BasicProgress<int>(i =>
                        {
                            currentBytes += i;
                            double totalCopied = (double)currentBytes / totalBytes;
                            progress(totalCopied);
                        }), null);
                        stream.CopyTo(destinationStream);
                    }
                }
            }
        }

        public static void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, Action<double> progress)
        {
            using (var zipArchive = ZipFile.OpenRead(sourceArchiveFileName))
            {
                // Uncompressed entry lengths, to match the bytes written to disk below.
                var totalBytes = zipArchive.Entries.Sum(e => e.Length);
                long currentBytes = 0;
                string destinationRoot = Path.GetFullPath(string.IsNullOrEmpty(destinationDirectoryName) ? "." : destinationDirectoryName);
                // The trailing separator keeps the StartsWith check exact, so a root of C:\out
                // doesn't accept C:\out2\file.
                if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    destinationRoot += Path.DirectorySeparatorChar;
                foreach (var entry in zipArchive.Entries)
                {
                    var fileToExtractPath = Path.GetFullPath(Path.Combine(destinationRoot, entry.FullName));
                    // An entry whose name resolves outside the root, through .. or an absolute
                    // path, stops extraction with an IOException; entries extracted before it
                    // remain.
                    if (!fileToExtractPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                        throw new IOException($"Archive entry '{entry.FullName}' is outside the destination directory.");
                    Directory.CreateDirectory(Path.GetDirectoryName(fileToExtractPath));
                    // Folder entries have an empty Name; their folder was created just above, so
                    // no file is written.
                    if (entry.Name.Length == 0)
                        continue;

                    using (var sourceStream = entry.Open())
                    using (var destinationStream = File.Create(fileToExtractPath))
                    {
                        // Here progress is counted on writes to the target file, not on reads.
                        var stream = new StreamWithProgress(destinationStream, null, new BasicProgress<int>(i =>
                        {
                            currentBytes += i;
                            double totalCopied = (double) currentBytes / totalBytes;
                            progress(totalCopied);
                        }));
                        sourceStream.CopyTo(stream);
                    }

                    // Set after the streams are disposed, so the archived modification time isn't
                    // overwritten by the write itself.
                    File.SetLastWriteTime(fileToExtractPath, entry.LastWriteTime.LocalDateTime);
                }
            }
        }

        /// <summary>
        /// Pass-through stream: reads report the bytes actually returned, writes report the
        /// requested count, and either reporter may be null.
        /// </summary>
        private class StreamWithProgress : Stream
        {
            private readonly Stream _stream;
            private readonly IProgress<int> _readProgress;
            private readonly IProgress<int> _writeProgress;

            public StreamWithProgress(Stream stream, IProgress<int> readProgress, IProgress<int> writeProgress)
            {
                _stream = stream;
                _readProgress = readProgress;
                _writeProgress = writeProgress;
            }

            public override bool CanRead => _stream.CanRead;
            public override bool CanSeek => _stream.CanSeek;
            public override bool CanWrite => _stream.CanWrite;
            public override long Length => _stream.Length;

            public override long Position
            {
                get => _stream.Position;
                set => _stream.Position = value;
            }

            public override void Flush()
            {
                _stream.Flush();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return _stream.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                _stream.SetLength(value);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var result = _stream.Read(buffer, offset, count);
                _readProgress?.Report(result);
                return result;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                _stream.Write(buffer, offset, count);
                _writeProgress?.Report(count);
            }
        }

        /// <summary>
        /// Calls the handler synchronously on the reporting thread, unlike Progress&lt;T&gt;, so
        /// the running total updates in order while CopyTo runs.
        /// </summary>
        private class BasicProgress<T> : IProgress<T>
        {
            private readonly Action<T> _handler;

            public BasicProgress(Action<T> handler)
            {
                _handler = handler;
            }

            void IProgress<T>.Report(T value)
            {
                _handler(value);
            }
        }
    }
}
