/*
 * Acts as the hub of the data layer: Init stores the server connector and products provider, then
 * builds one instance of each data module. It hands every module this object and the shared local
 * cache. Modules reach the server through the internal ServerAPI. Callers use the interface-typed
 * properties, which expose the internal module instances. Init must run before any of these
 * properties is read, because they stay null until then.
 */
using ILocalization = IxvoNo.Interfaces.ILocalization;
using IxvoNo.Data.Modules;
using IxvoNo.DTS;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Legacy;
using UnityEngine;
using Settings = IxvoNo.Data.Modules.Settings;

namespace IxvoNo.Data
{
	public class Data : MonoBehaviour, IData
	{
		/// <summary>
		/// Read through the connector on every access, so it always reflects whatever API the
		/// connector holds at that moment.
		/// </summary>
		internal IServerAPI ServerAPI => ServerConnector.API;
		internal IServerConnector ServerConnector { get; private set; }
		internal IProductsProvider ProductsProvider { get; private set; }

		public ICategories Categories => CategoriesInt;
		public IClients Clients => ClientsInt;
		public IDocuments Documents => DocumentsInt;
		public IFiles Files => FilesInt;
		public IImages Images => ImagesInt;
		public ILocalization Localization => LocalizationInt;
		public IMailSender MailSender => MailSenderInt;
		public IMessages Messages => MessagesInt;
		public IProducts Products => ProductsInt;
		public ISettings Settings => SettingsInt;
		public ITeams Teams => TeamsInt;
		public IUsers Users => UsersInt;

		/// <summary>
		/// These concrete instances are internal, so code in this assembly can reach members that
		/// are not on the interfaces, such as the Clients document handlers.
		/// </summary>
		internal Categories CategoriesInt { get; private set; }
		internal Clients ClientsInt { get; private set; }
		internal Documents DocumentsInt { get; private set; }
		internal Files FilesInt { get; private set; }
		internal Images ImagesInt { get; private set; }
		internal Modules.Localization LocalizationInt { get; private set; }
		internal MailSender MailSenderInt { get; private set; }
		internal Messages MessagesInt { get; private set; }
		internal Products ProductsInt { get; private set; }
		internal Settings SettingsInt { get; private set; }
		internal Teams TeamsInt { get; private set; }
		internal Users UsersInt { get; private set; }


		public void Init(IServerConnector serverConnector, ILocalCache localCache, IProductsProvider productsProvider)
		{
			ServerConnector = serverConnector;
			ProductsProvider = productsProvider;
			
			CategoriesInt = new Categories(this, localCache);
			ClientsInt = new Clients(this, localCache);
			DocumentsInt = new Documents(this, localCache);
			FilesInt = new Files(this, localCache);
			ImagesInt = new Images(this, localCache);
			LocalizationInt = new Modules.Localization(this, localCache);
			// The mail sender is the only module built without the local cache.
			MailSenderInt = new MailSender(this);
			MessagesInt = new Messages(this, localCache);
			ProductsInt = new Products(this, localCache);
			SettingsInt = new Settings(this, localCache);
			TeamsInt = new Teams(this, localCache);
			UsersInt = new Users(this, localCache);
		}

		/// <summary>
		/// Only the images module is cleared; the memory caches of the other modules are left as
		/// they are.
		/// </summary>
		public void ClearMemoryCache()
		{
			ImagesInt.ClearMemoryCache();
		}
	}
}
