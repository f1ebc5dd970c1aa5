namespace JalvaLix.Core
{
    /// <summary>
    /// One progress report of an upload or download. TotalBytes is 0 when the size is unknown;
    /// PercentComplete runs from 0 to 1.
    /// </summary>
    public class ProgressReporterBytes
    {
        public ProgressReporterBytes(string filename, long bytesReceived, long totalBytes)
        {
            Filename = filename;
            BytesReceived = bytesReceived;
            TotalBytes = totalBytes;
        }

        public string Filename { get; set; }
        public long BytesReceived { get; private set; }
        public long TotalBytes { get; private set; }
        public bool IsStart { get; set; }
        public bool IsFinished { get; set; }

        public double PercentComplete { get { return TotalBytes > 0 ? (double)BytesReceived / TotalBytes : 0; } }
    }
}
