using System.IO;

namespace JalvaLix.Core.API
{
    /// <summary>
    /// A downloaded file. The source stream is copied in the constructor, because the caller
    /// disposes it right after; ContentLength is 0 when the server sent none.
    /// </summary>
    public class DownloadResult
    {
        public DownloadResult(string fileName, Stream stream, string mediaType, long contentLength)
        {
            FileName = fileName;
            MediaType = mediaType;
            ContentLength = contentLength;
            Stream = new MemoryStream();
            stream.CopyTo(Stream);
            Stream.Position = 0;
        }

        public string FileName { get; private set; }
        public string MediaType { get; private set; }
        public Stream Stream { get; private set; }
        public long ContentLength { get; private set; }

        /// <summary>
        /// Whether the file was stored where it was asked for.
        /// </summary>
        public bool IsSuccess { get; set; }
    }
}
