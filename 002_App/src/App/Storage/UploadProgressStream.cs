using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem.Windows;

namespace App.Storage
{
    /// <summary>
    /// The content of a file being sent: reads pass through to the file and report their progress
    /// to the engine's progress event.
    /// </summary>
    internal class UploadProgressStream : Stream
    {
        private readonly Stream content;
        private readonly long length;
        private readonly ItemsChangeProgressEventArgs progress;
        private readonly EngineWindows engine;

        public UploadProgressStream(Stream content, long length, ItemsChangeProgressEventArgs progress, EngineWindows engine)
        {
            this.content = content;
            this.length = length;
            this.progress = progress;
            this.engine = engine;
        }

        public override bool CanRead => true;
        public override bool CanSeek => content.CanSeek;
        public override bool CanWrite => false;
        public override long Length => length;

        public override long Position
        {
            get => content.Position;
            set => content.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            int read = await content.ReadAsync(buffer, offset, count, cancellationToken);
            if (progress != null && read > 0)
            {
                progress.Position = content.Position;
                progress.Length = length;
                await engine.OnItemsProgressAsync(progress);
            }
            return read;
        }

        public override long Seek(long offset, SeekOrigin origin) => content.Seek(offset, origin);
        public override void Flush() { }
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing) content.Dispose();
            base.Dispose(disposing);
        }
    }
}
