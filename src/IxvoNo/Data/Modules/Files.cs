/*
 * Returns file contents by path: first from a per-path promise map, then from a disk cache, then
 * from the server. Downloaded bodies are saved to disk.
 */
using System.Collections.Generic;
using System.IO;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
    public class Files : IFiles
    {
        private readonly Data data;
        private readonly ILocalCacheCustom diskCache;

        /// <summary>
        /// Holds promises, not bytes, so callers asking for the same path during a download share
        /// one request. Resolved entries stay for later calls.
        /// </summary>
        private readonly Dictionary<string, IPromise<FileWrapper>> memoryCache = new Dictionary<string, IPromise<FileWrapper>>();

        public Files(Data data, ILocalCache localCache)
        {
            this.data = data;
            diskCache = localCache.Custom;
        }
        
        public IPromise<FileWrapper> Get(string filePathAndName)
        {
            if (memoryCache.TryGetValue(filePathAndName, out IPromise<FileWrapper> promise))
            {
                return promise;
            }
            
            string cacheFileName = GetFileNameFromPath(filePathAndName);

            if (diskCache.TryLoad(cacheFileName, out byte[] cachedFile))
            {
                promise = Deferred<FileWrapper>.Resolved(FileWrapper.FromFullPath(filePathAndName, cachedFile));
                memoryCache.Add(filePathAndName, promise);
                
                return promise;
            }

            promise = data.ServerAPI.GetFile(filePathAndName);
            memoryCache.Add(filePathAndName, promise);
            
            promise.Done(file => diskCache.Save(cacheFileName, file.Body));
            // A failed download drops its entry, so the next Get tries again.
            promise.Fail(() => memoryCache.Remove(filePathAndName));

            return promise;
        }
        
        /// <summary>
        /// Turns both path separators into underscores to make a flat cache name, e.g.
        /// "docs/a\b.pdf" becomes "file_docs_a_b.pdf.dat".
        /// </summary>
        private static string GetFileNameFromPath(string filePathAndName)
        {
            return "file_" + filePathAndName.Replace('/', '_').Replace('\\', '_') + ".dat";
        }
        
    }
}
