/*
 * A list row for one teammate that opens or deletes that teammate through the caller's commands
 * and fills in the name and avatar asynchronously. Initialize records the user id, binds the
 * commands to it and shows the short-data name at once. It then loads the user record twice, first
 * with both Users.Get flags false and then with the last flag true, updating the row each time.
 * Every callback checks that the row still exists and still shows the same user, because it may be
 * destroyed or re-initialized before loads finish.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using IxvoNo.uGUIForms.Attributes;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms.Controls {
    [InstantiableElement("Prefabs/Controls/Teammates List Element")]
    public class TeammatesListElement : EditableListElement<TeammatesListElement> {
        public IxvoNo.Common.Serialization.GuidSerializable userId { get; private set; }
        public IPromise Initialize(
            TeamInfo.Teammate userShortData, TeammatesList baseList,
            Action<IxvoNo.Common.Serialization.GuidSerializable, ButtonProcessResultCallbacks> onOpenCommand,
            Action<IxvoNo.Common.Serialization.GuidSerializable, ButtonProcessResultCallbacks> onDeleteCommand
        ) {
            var deferred = new Deferred();
            userId = userShortData.userId;
            // The command lambdas read userId when invoked, so they act on the row's id at click
            // time. A null command is passed on as null.
            Initialize(
                baseList, EditableListMode.Open,
                onOpenCommand != null ? 
                   (Action<ButtonProcessResultCallbacks>) (callbacks => { onOpenCommand(userId, callbacks); })
                : null,
                onDeleteCommand != null ? 
                   (Action<ButtonProcessResultCallbacks>) (callbacks => { onDeleteCommand(userId, callbacks); })
                : null, null
            );
            SetLabel(userShortData.name);
            Root.Root.Data.Users.Get(userShortData.userId, false, false).Done(userData => {
                // Unity's overloaded bool makes !this true for a destroyed component. The id check
                // drops results for a row re-initialized for another user.
                if (!this || userId != userShortData.userId)
                    return;
                UpdateContent(userData);
                Root.Root.Data.Users.Get(userShortData.userId, false, true).Done(refreshedUserData => {
                    if (!this || userId != userShortData.userId)
                        return;
                    UpdateContent(refreshedUserData);
                });
            }).Always(()=> deferred.Resolve());
            Show();
            return deferred;
        }

        void UpdateContent(UserInfo userData) {
            SetLabel(userData.displayName);
            // On image load failure the generic avatar from the global config is shown. Both
            // branches repeat the existence and id checks.
            Root.Root.Data.Images.Get(userData.avatarId).Done(img => { if (this && userId == userData.id) SetMainImage(img.texture); }).Fail(()=> { if (this && userId == userData.id) SetMainImage(Root.Root.GlobalConfig.genericUserAvatar); });
        }
    }
}
