/*
 * Fetches one file, named by its path and name, through a promise.
 */
using IxvoNo.Common;
using IxvoNo.Common.Promises;

namespace IxvoNo.Interfaces
{
    public interface IFiles
    {
        IPromise<FileWrapper> Get(string filePathAndName);
    }
}
