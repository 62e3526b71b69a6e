/*
 * Keeps category lists, one global list and one per team, in smart caches backed by JSON files,
 * and refreshes them from the server. Reads try memory first, then the server, and on a
 * DisconnectException fall back to the copy on disk. Lists from the server are sorted by order
 * before they are saved. Writes call the server first and patch the cached list only after that
 * call succeeds. A test-tools flag loaded from the local cache cuts out the server: reads then
 * behave as if disconnected, and writes succeed at once, changing only the local cache.
 */
using System;
using IxvoNo.Configuration;
using IxvoNo.Interfaces;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Common.Promises;

namespace IxvoNo.Data.Modules
{
	public class Categories : ICategories
	{
		private readonly Data data;

		private readonly ISmartCacheSingle<CategoriesList> globalCategoriesList;
		private readonly ISmartCacheMulti<CategoriesList> teamCategoriesLists;
		private readonly bool blockServerProductsAndCategoriesUpdate;


		public Categories(Data data, ILocalCache localCache)
		{
			this.data = data;

			// The flag is false unless a TestTools record is stored in the local cache and has it
			// set.
			blockServerProductsAndCategoriesUpdate = localCache.Typed.TryLoad(out TestTools testTools) && testTools.blockServerProductsAndCategoriesUpdate;

			globalCategoriesList = localCache.CreateSmartCacheSingleJson<CategoriesList>("categories_global.json");
			// The {0} slot takes the team id string, giving one file per team.
			teamCategoriesLists = localCache.CreateSmartCacheMultiJson<CategoriesList>("categories_team-{0}.json");
		}

		public IPromise<CategoriesList> GetGlobal()
		{
			// A memory hit resolves at once, so the server is not asked while the list is held in
			// memory.
			if (globalCategoriesList.TryLoadFromMemory(out CategoriesList memory)) return Deferred<CategoriesList>.Resolved(memory);

			var resultPromise = Deferred<CategoriesList>.GetFromPool();
			// When blocked, an already rejected DisconnectException is used, so the Fail branch
			// below serves the disk copy exactly as it does when offline.
			var loadingPromise = blockServerProductsAndCategoriesUpdate 
				? Deferred<CategoriesList>.Rejected(new DisconnectException()) 
				: data.ServerAPI.GetCategoriesGlobal();
			
			loadingPromise
				.Done(
					categories =>
					{
						Sort(ref categories);
						globalCategoriesList.Save(categories);
						resultPromise.Resolve(categories);
					})
				.Fail(
					ex =>
					{
						// Only a disconnect falls back to disk; any other error, or a disconnect
						// with nothing on disk, is passed on to the caller.
						if(ex is DisconnectException && globalCategoriesList.TryLoadFromDisk(out CategoriesList disk))
						{
							resultPromise.Resolve(disk);
							return;
						}
						resultPromise.Reject(ex);
					});

			return resultPromise;
		}

		public IPromise<CategoriesList> GetTeam(Guid teamId)
		{
			if (teamCategoriesLists.TryLoadFromMemory(teamId.ToString(), out CategoriesList memory)) return Deferred<CategoriesList>.Resolved(memory);

			var resultPromise = Deferred<CategoriesList>.GetFromPool();
			var loadingPromise = blockServerProductsAndCategoriesUpdate 
				? Deferred<CategoriesList>.Rejected(new DisconnectException()) 
				: data.ServerAPI.GetCategoriesTeam(teamId);

			loadingPromise
				.Done(
					categories =>
					{
						Sort(ref categories);
						teamCategoriesLists.Save(teamId.ToString(), categories);
						resultPromise.Resolve(categories);
					})
				.Fail(
					ex =>
					{
						if (ex is DisconnectException && teamCategoriesLists.TryLoadFromDisk(teamId.ToString(), out CategoriesList disk))
						{
							resultPromise.Resolve(disk);
							return;
						}
						resultPromise.Reject(ex);
					});

			return resultPromise;
		}

		/// <summary>
		/// Falls back to the global list only when the team list loads but is empty; a failed team
		/// load rejects without trying the global list.
		/// </summary>
		public IPromise<CategoriesList> GetActive(Guid teamId)
		{
			var result = Deferred<CategoriesList>.GetFromPool();
			GetTeam(teamId)
				.Done(teamCategories =>
				{
					if (teamCategories.categories.Count > 0) result.Resolve(teamCategories);
					else
					{
						GetGlobal()
							.Done(globalCategories => result.Resolve(globalCategories))
							.Fail(ex => result.Reject(ex));
					}
				})
				.Fail(ex =>
				{
					result.Reject(ex);
				});
			return result;
		}

		public IPromise AddGlobal(CategoriesList.CategoryInfo category)
		{
			
			// With the flag set, the server call is replaced by an already resolved promise, so
			// only the cached list changes.
			var adding = blockServerProductsAndCategoriesUpdate 
				? Deferred.Resolved() 
				: data.ServerAPI.AddCategoryGlobal(category);
			
			// Callers get the server promise itself, so they see a failure, and the cache is
			// edited only on success.
			adding.Done(
				() => globalCategoriesList.Edit(list =>
				{
					Set(ref list, category);
					return list;
				}));
			return adding;
		}

		public IPromise AddTeam(Guid teamId, CategoriesList.CategoryInfo category)
		{
			var adding = blockServerProductsAndCategoriesUpdate 
				? Deferred.Resolved() 
				: data.ServerAPI.AddCategoryTeam(teamId, category);
			adding.Done(
				() => teamCategoriesLists.Edit(teamId.ToString(), list =>
				{
					Set(ref list, category);
					return list;
				}));
			return adding;
		}

		public IPromise EditGlobal(CategoriesList.CategoryInfo category)
		{
			var editing = blockServerProductsAndCategoriesUpdate 
				? Deferred.Resolved() 
				: data.ServerAPI.EditCategory(category);
			editing.Done(
				() => globalCategoriesList.Edit(list =>
				{
					Set(ref list, category);
					return list;
				}));
			return editing;
		}

		public IPromise EditTeam(Guid teamId, CategoriesList.CategoryInfo category)
		{
			// Team edits go through the same server call as global edits; only the cache that gets
			// patched differs.
			var editing = blockServerProductsAndCategoriesUpdate 
				? Deferred.Resolved() 
				: data.ServerAPI.EditCategory(category);
			editing.Done(
				() => teamCategoriesLists.Edit(teamId.ToString(), list =>
				{
					Set(ref list, category);
					return list;
				}));
			return editing;
		}

		public IPromise DeleteGlobal(Guid categoryId)
		{
			var deleting = blockServerProductsAndCategoriesUpdate 
				? Deferred.Resolved() 
				: data.ServerAPI.DeleteCategory(categoryId);
			deleting.Done(
				() => globalCategoriesList.Edit(list =>
				{
					Delete(ref list, categoryId);
					return list;
				}));
			return deleting;
		}

		public IPromise DeleteTeam(Guid teamId, Guid categoryId)
		{
			var deleting = blockServerProductsAndCategoriesUpdate 
				? Deferred.Resolved() 
				: data.ServerAPI.DeleteCategory(categoryId);
			deleting.Done(
				() => teamCategoriesLists.Edit(teamId.ToString(), list =>
				{
					Delete(ref list, categoryId);
					return list;
				}));
			return deleting;
		}

		/// <summary>
		/// Walks backwards so that RemoveAt never shifts an unvisited item onto an index already
		/// passed; every entry with the id is removed, not only the first.
		/// </summary>
		static void Delete(ref CategoriesList categoriesList, Guid categoryId)
		{
			var categories = categoriesList.categories;
			for (int i = categories.Count - 1; i >= 0; i--) if (categories[i].id == categoryId) categories.RemoveAt(i);
		}

		/// <summary>
		/// Works as an upsert. For a list [A order 1, B order 3] and a new B with order 0, the old
		/// B is removed, the new B appended, and the sort gives [B, A].
		/// </summary>
		static void Set(ref CategoriesList categoriesList, CategoriesList.CategoryInfo categoryInfo)
		{
			Delete(ref categoriesList, categoryInfo.id);
			categoriesList.categories.Add(categoryInfo);
			Sort(ref categoriesList);
		}

		/// <summary>
		/// Sorts ascending by order; List.Sort is not stable, so entries with equal order may end
		/// up in any relative order.
		/// </summary>
		static void Sort(ref CategoriesList categories) => categories.categories.Sort((a, b) => a.order.CompareTo(b.order));
	}
}
