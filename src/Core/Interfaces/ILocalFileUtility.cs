/*
 * File helpers over local paths: MIME type, name, extension and size lookups, validity checks,
 * deletion, purging a directory by cache age in days, stream creation, and storing a
 * DownloadResult with optional progress reporting.
 */
using System.Threading.Tasks;
using JalvaLix.Core.API;

namespace JalvaLix.Core.Interfaces
{
    public interface ILocalFileUtility
    {
        string GetMimeType(string url);

        /// <summary>
        /// External storage has a directory path and an availability flag.
        /// </summary>
        string ExternalStorageDir { get; }

        bool IsExternalStorageAvailable { get; }

        string GetFileName(string filePath);
        string GetFileExtension(string fileName);
        long GetFileSize(string filePath);
        bool IsValidFile(string filePath);
        void Delete(string filePath);
        void DeleteDirectory(string path);
        Task<bool> Store(string filePath, DownloadResult result, System.IProgress<ProgressReporterBytes> progressReporter = null);
        void PurgeDirectory(string path, int cacheDurationInDays);
        System.IO.Stream CreateFileStream(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share, int bufferSize, bool useAsync);
    }
}
