/*
 * Sets up one account row in an editable list. It stores the user id, wires the open and delete
 * commands to pass that id along, labels the row with the e-mail and shows it. The returned
 * promise resolves once the user-data request finishes, whether it succeeds or fails. The avatar
 * loads afterwards and falls back to the global generic avatar when the image can't be fetched.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms.Controls {
    public class AccountsListElement : EditableListElement<AccountsListElement> {
        public IxvoNo.Common.Serialization.GuidSerializable userId { get; private set; }
        public IPromise Initialize(
            UsersList.UserShortInfo accountShortData, AccountsList baseList,
            Action<IxvoNo.Common.Serialization.GuidSerializable, ButtonProcessResultCallbacks> onOpenCommand,
            Action<IxvoNo.Common.Serialization.GuidSerializable, ButtonProcessResultCallbacks> onDeleteCommand
        ) {
            var deferred = new Deferred();
            userId = accountShortData.id;
            Initialize(
                baseList, EditableListMode.Open,
                onOpenCommand != null ? 
                   (Action<ButtonProcessResultCallbacks>) (callbacks => { onOpenCommand(userId, callbacks); })
                : null,
                onDeleteCommand != null ? 
                   (Action<ButtonProcessResultCallbacks>) (callbacks => { onDeleteCommand(userId, callbacks); })
                : null,
                null
            );
            SetLabel(accountShortData.eMail);
            Root.Root.Data.Users.Get(accountShortData.id, false, false).Done(userData => {
                // Skips the update if the element was destroyed, or reused for another user,
                // before the data arrived.
                if (!this || userId != accountShortData.id)
                    return;
                UpdateContent(userData);
            }).Always(()=> deferred.Resolve());
            Show();
            return deferred;
        }

        void UpdateContent(UserInfo userData) {
            Root.Root.Data.Images.Get(userData.avatarId).Done(img => SetMainImage(img.texture)).Fail(()=> SetMainImage(Root.Root.GlobalConfig.genericUserAvatar));
        }
    }
}
