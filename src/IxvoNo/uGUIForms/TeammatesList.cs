/*
 * Shows one team's members as an editable, searchable list, with edit, delete and create actions
 * delegated to the caller. usersAll holds the full roster with the current user sorted first, and
 * usersShown holds the subset matching the search text. The base class is told how many rows to
 * show through SetElements, and InitializeElement maps each row index into usersShown. Initialize
 * loads the team, adds a "new teammate" element, fills the list, then fetches the team again and
 * refills. UpdateUserData and RemoveUser let callers patch the list after an edit or delete
 * without rebuilding the window.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
    public class TeammatesList : EditableList<TeammatesListElement>
    {
        public override Data.Enums.UILayers myUILayer => Data.Enums.UILayers.Windows;

        private System.Action<GuidSerializable, ButtonProcessResultCallbacks> onEditTeammate;
        private System.Action<GuidSerializable, RectTransform, ButtonProcessResultCallbacks> onDeleteTeammate;

        private Guid teamId;
        private readonly List<TeamInfo.Teammate> usersAll = new List<TeamInfo.Teammate>();
        private readonly List<TeamInfo.Teammate> usersShown = new List<TeamInfo.Teammate>();
        /// <summary>
        /// An empty string means no filter. It is updated through ApplySearchFilter, which the base
        /// class receives as its search callback.
        /// </summary>
        private string searchString = "";

        public IPromise Initialize(Guid teamId, EditableListMode mode, Action onMenuButton,
            Action<GuidSerializable, ButtonProcessResultCallbacks> onEditTeammate,
            Action<GuidSerializable, RectTransform, ButtonProcessResultCallbacks> onDeleteTeammate,
            Action<ButtonProcessResultCallbacks> onNewTeammate)
        {
            this.teamId = teamId;
            Initialize(onMenuButton, ApplySearchFilter);
            this.onEditTeammate = onEditTeammate;
            this.onDeleteTeammate = onDeleteTeammate;
            gameObject.AddComponent<CloseWindowOnDisconnect>().Init();

            Root.Root.Data.Teams.Get(teamId).Done(team =>
            {
                // Unity's overloaded bool is false once this component is destroyed. This stops
                // late promise callbacks from touching a closed window.
                if (this)
                {
                    var newTeammatesListElement = AddToLayout<NewTeammatesListElement>();
                    newTeammatesListElement.Initialize(this, onNewTeammate);

                    SetMode(mode);

                    // Once the first fill completes, the team is fetched a second time and the
                    // list is refilled from that result.
                    UpdateContent(team.teammates).Done(() =>
                    { 
                        Root.Root.Data.Teams.Get(teamId).Done(updatedTeam =>
                        {
                            if (this)
                            {
                                UpdateContent(updatedTeam.teammates);
                            }
                        });
                    });
                }
            });
            return new Deferred().Resolve();
        }
        
        public void UpdateUserData(GuidSerializable changedUserId)
        {
            Root.Root.Data.Teams.Get(teamId).Done(team =>
            {
                // Acts only if the user is still in the team. It replaces the usersAll entry and
                // re-initializes every visible row for that user directly, without re-running the
                // filter or SetElements.
                var changedUserIndexInTeam = team.teammates.FindIndex(x => x.userId == changedUserId);
                if (changedUserIndexInTeam >= 0)
                {
                    var changedUserIndexInAllUsers = usersAll.FindIndex(x => x.userId == changedUserId);
                    if (changedUserIndexInAllUsers >= 0)
                        usersAll[changedUserIndexInAllUsers] = team.teammates[changedUserIndexInTeam];

                    foreach (var listElement in elements)
                    {
                        if (listElement.userId == changedUserId)
                            InitTeammatesListElement(team.teammates[changedUserIndexInTeam], listElement);
                    }
                }
            });
        }

        public void RemoveUser(GuidSerializable userId)
        {
            // Removes the first entry with that id and re-filters. An unknown id changes nothing.
            var index = usersAll.FindIndex(x => x.userId == userId);
            if (index >= 0)
            {
                usersAll.RemoveAt(index);
                UpdateContent();
            }
        }

        private void ApplySearchFilter(string newSearchFilter)
        {
            searchString = newSearchFilter;
            UpdateContent();
        }

        private IPromise UpdateContent(List<TeamInfo.Teammate> users)
        {
            var myId = Root.Root.Profile.CurrentUserInfo.Value.id;
            usersAll.Clear();
            usersAll.AddRange(users);
            // The comparer returns -1 when a is the current user, +1 when b is, and 0 otherwise.
            // Example: a=me, b=other gives -1, so the current user sorts first. List.Sort is
            // unstable, so the relative order of the other users is not guaranteed.
            usersAll.Sort((a, b) => (a.userId == myId? -1 : 0) + (b.userId == myId? 1 : 0));
            return UpdateContent();
        }

        private IPromise UpdateContent()
        {
            // Both sides are lowercased with the current culture, so matching is case-insensitive
            // substring search; for example, "ann" matches "Joanna".
            var searchStringLowerCase = searchString.ToLower();
            usersShown.Clear();
            foreach(var user in usersAll)
            {
                if (string.IsNullOrEmpty(searchString) || user.name.ToLower().Contains(searchStringLowerCase))
                {
                    usersShown.Add(user);
                }
            }

            // The returned promise comes from the base class rebuilding that many rows.
            return SetElements(usersShown.Count);
        }

        protected override IPromise InitializeElement(TeammatesListElement listElement, int index)
        {
            // The index refers to usersShown, so UpdateContent must have filled it first.
            return InitTeammatesListElement(usersShown[index], listElement);
        }

        private IPromise InitTeammatesListElement(TeamInfo.Teammate account, TeammatesListElement accountListElement)
        {
            // Resolves only after the row is initialized and its selection and mode are applied.
            // It still resolves if the window was destroyed meanwhile, and initialization failures
            // are passed through as a rejection.
            var deferred = new Deferred();
            var myId = Root.Root.Profile.CurrentUserInfo.Value.id;

            accountListElement.Initialize(account, this, onEditTeammate, DeleteTeammate)
                .Done(() =>
                {
                    if (this)
                    {
                        // Only the current user's row is shown selected.
                        accountListElement.SetSelection(myId == account.userId);
                        accountListElement.SetMode(mode);
                    }

                    deferred.Resolve();
                })
                .Fail(ex => { deferred.Reject(ex); });
            return deferred;
        }

        private void DeleteTeammate(GuidSerializable userIdToDelete,
            ButtonProcessResultCallbacks callbacks)
        {
            // Builds a separate copy of the row, with no owner list and no callbacks, set to
            // Delete mode. Its RectTransform is passed to the delete callback, and Destroy is
            // called on element once the callback returns.
            var element = Instantiate(GetControlPrefab<TeammatesListElement>());
            element.Initialize(
                usersAll.Find(x => x.userId == userIdToDelete), 
                null, null, null);
            element.SetSelection(false);
            element.SetMode(EditableListMode.Delete);

            onDeleteTeammate(userIdToDelete, element.GetComponent<RectTransform>(), callbacks);

            GameObject.Destroy(element);
        }
    }
}
