// Stands in for the cloud API client (ShareFile.Api.Client): file uploads with progress events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Transfers.Uploaders;

namespace ShareFile.Api.Client.Transfers
{
    public class TransferProgress
    {
        public long BytesTransferred { get; set; }
    }

    public class TransferEventArgs : EventArgs
    {
        public TransferProgress Progress { get; set; }
    }

    /// <summary>Where an interrupted upload stood.</summary>
    public class ActiveUploadState
    {
    }

    public class UploadedFile : ODataObject
    {
        public string FileName { get; set; }
        public long Size { get; set; }
    }

    public class UploadResponse : List<UploadedFile>
    {
    }

    public interface IUploader
    {
        event EventHandler<TransferEventArgs> OnTransferProgress;
        Task<UploadResponse> UploadAsync(CancellationToken token = default);
    }

    /// <summary>
    /// Sends the stream as one "Upload" query; the request provider writes it in parts of
    /// PartConfig.InitialPartSize and calls ReportProgress after each.
    /// </summary>
    public class FileUploader : IUploader
    {
        readonly IShareFileClient client;

        public FileUploader(IShareFileClient client, UploadSpecificationRequest request, Stream stream, FileUploaderConfig config, int? expirationDays)
        {
            this.client = client;
            Request = request;
            Stream = stream;
            Config = config;
            ExpirationDays = expirationDays;
        }

        public event EventHandler<TransferEventArgs> OnTransferProgress;

        public UploadSpecificationRequest Request { get; }
        public Stream Stream { get; }
        public FileUploaderConfig Config { get; }
        public int? ExpirationDays { get; }

        public Task<UploadResponse> UploadAsync(CancellationToken token = default) =>
            new Query<UploadResponse>(client, "Items", "Upload") { IdsUri = Request.Parent, Body = this }.ExecuteAsync(token);

        public void ReportProgress(long bytesTransferred)
        {
            OnTransferProgress?.Invoke(this, new TransferEventArgs { Progress = new TransferProgress { BytesTransferred = bytesTransferred } });
        }
    }
}

namespace ShareFile.Api.Client.Transfers.Uploaders
{
    public class FilePartConfig
    {
        public int InitialPartSize { get; set; } = 4 * 1024 * 1024;
        public int MaxPartSize { get; set; } = 16 * 1024 * 1024;
    }

    public class FileUploaderConfig
    {
        /// <summary>Milliseconds.</summary>
        public int HttpTimeout { get; set; } = 60000;
        public FilePartConfig PartConfig { get; set; } = new FilePartConfig();
    }
}
