/*
 * Downloads a URL as bytes or text through promises, with an optional progress callback, and also
 * exposes an overall nullable progress with a change event.
 */
using IxvoNo.Common.Promises;
using System;
using UnityEngine;

namespace IxvoNo.RootInterfaces
{
    public interface IWebDownloader
    {
        IPromise<byte[]> DownloadFileBinary(string fileURL, Action<float> progressCallback = null);
        IPromise<string> DownloadFileText(string fileURL, Action<float> progressCallback = null);

        event Action OnDownloadProgressChanged;
        float? CurrentDownloadProgress { get; }
    }
}
