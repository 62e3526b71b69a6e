using System;
using System.Collections;
using IxvoNo.Common.Promises;
using IxvoNo.RootInterfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace IxvoNo.Network
{
    /// <summary>
    /// files by URL over UnityWebRequest, one progress figure for all downloads under way
    /// </summary>
    public class WebDownloader : MonoBehaviour, IWebDownloader
    {
        public event Action OnDownloadProgressChanged = delegate { };

        /// <summary>
        /// Null while no download is running. Otherwise it is the mean progress, from 0 to 1, of
        /// the running downloads.
        /// </summary>
        public float? CurrentDownloadProgress { get; private set; }

        private int downloadsInProgress;
        /// <summary>
        /// Holds the sum of the latest downloadProgress of each running download. Example: two
        /// downloads at 0.2 and 0.6 give a sum of 0.8 and a shared figure of 0.4.
        /// </summary>
        private float progressSum;

        public IPromise<byte[]> DownloadFileBinary(string fileURL, Action<float> progressCallback = null)
        {
            var deferred = new Deferred<byte[]>();
            StartCoroutine(Download(fileURL, progressCallback, request => deferred.Resolve(request.downloadHandler.data), deferred.Reject));
            return deferred;
        }

        public IPromise<string> DownloadFileText(string fileURL, Action<float> progressCallback = null)
        {
            var deferred = new Deferred<string>();
            StartCoroutine(Download(fileURL, progressCallback, request => deferred.Resolve(request.downloadHandler.text), deferred.Reject));
            return deferred;
        }

        private IEnumerator Download(string fileURL, Action<float> progressCallback, Action<UnityWebRequest> onDone, Action<Exception> onFail)
        {
            downloadsInProgress++;
            SetProgress(progressSum / downloadsInProgress);
            float progress = 0f;
            using (var request = UnityWebRequest.Get(fileURL))
            {
                var operation = request.SendWebRequest();
                while (!operation.isDone)
                {
                    progressCallback?.Invoke(request.downloadProgress);
                    // Adds only the change since the previous frame, so this download's share of
                    // the sum always equals its current progress.
                    progressSum += request.downloadProgress - progress;
                    progress = request.downloadProgress;
                    SetProgress(progressSum / downloadsInProgress);
                    yield return null;
                }
                // The callback gets 1 at the end even when the request failed.
                progressCallback?.Invoke(1f);

                downloadsInProgress--;
                // Removes this download's last share before reporting the result, so the figure
                // covers only downloads still running.
                progressSum -= progress;
                SetProgress(downloadsInProgress > 0 ? (float?)(progressSum / downloadsInProgress) : null);

                if (request.result == UnityWebRequest.Result.Success)
                    onDone(request);
                else
                    onFail(new Exception("download of " + fileURL + " failed: " + request.error));
            }
        }

        private void SetProgress(float? progress)
        {
            CurrentDownloadProgress = progress;
            OnDownloadProgressChanged();
        }
    }
}
