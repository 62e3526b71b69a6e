using IxvoNo.Interfaces.Legacy;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// the server's data, each part kept in a local cache for offline use
    /// </summary>
    public interface IData
    {
        ICategories Categories { get; }
        IClients Clients { get; }
        IDocuments Documents { get; }
        IFiles Files { get; }
        IImages Images { get; }
        ILocalization Localization { get; }
        IMailSender MailSender { get; }
        IMessages Messages { get; }
        IProducts Products { get; }
        ISettings Settings { get; }
        ITeams Teams { get; }
        IUsers Users { get; }

        /// <summary>
        /// Must run before any part is used. The parts reach the server through serverConnector and
        /// keep their copies in localCache.
        /// </summary>
        void Init(IServerConnector serverConnector, ILocalCache localCache, IProductsProvider productsProvider);
        /// <summary>
        /// Drops only what the parts hold in memory; their copies on disk stay for offline use.
        /// </summary>
        void ClearMemoryCache();
    }
}
