/*
 * Reads and changes categories at two scopes, global and per team, and answers each call with a
 * promise. GetActive chooses between the two scopes.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface ICategories
    {
        IPromise<CategoriesList> GetGlobal();
        IPromise<CategoriesList> GetTeam(Guid teamId);

        /// <summary>
        /// the team's categories, or the global ones when the team has none
        /// </summary>
        IPromise<CategoriesList> GetActive(Guid teamId);

        /// <summary>
        /// Each change has a global form and a team form, and the team form takes the team's id
        /// first.
        /// </summary>
        IPromise AddGlobal(CategoriesList.CategoryInfo category);
        IPromise AddTeam(Guid teamId, CategoriesList.CategoryInfo category);
        IPromise EditGlobal(CategoriesList.CategoryInfo category);
        IPromise EditTeam(Guid teamId, CategoriesList.CategoryInfo category);
        IPromise DeleteGlobal(Guid categoryId);
        IPromise DeleteTeam(Guid teamId, Guid categoryId);
    }
}
