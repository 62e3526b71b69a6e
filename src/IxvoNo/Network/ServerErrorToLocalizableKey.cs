/*
 * Turns a server error code into the localization key for the message shown to the user. The
 * single extension method is one switch. Several different codes share the same key, OK maps to no
 * key, and any code without its own case gets a generic fallback key.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.Network
{
    public static class ServerErrorToLocalizableKey
    {
        /// <summary>
        /// Extension method, called as errorCode.ToTextString(). It returns a LocalizationKey
        /// rather than a string.
        /// </summary>
        public static LocalizationKey ToTextString(this ServerError errorCode)
        {
			switch (errorCode)
			{
				// Success maps to None, so an OK code carries no error message.
				case ServerError.OK: return LocalizationKey.None;
				case ServerError.REST_CODE_400: return LocalizationKey.Error03_SomethingWentWrongTryLater;
				case ServerError.REST_CODE_401: return LocalizationKey.Error03_SomethingWentWrongTryLater;
				case ServerError.REST_CODE_401_NO_ROLE: return LocalizationKey.Error03_SomethingWentWrongTryLater;
				case ServerError.REST_CODE_403: return LocalizationKey.Error06_AccessDeniedContactAdmin;
				case ServerError.REST_CODE_404_OUTDATED_BINARIES: return LocalizationKey.Error08_WrongClientVersionTryUpdate;
				case ServerError.REST_CODE_404_METHOD_NOT_FOUND: return LocalizationKey.Error31_InternalServerError;
				case ServerError.REST_CODE_404_REQUEST_NOT_FOUND: return LocalizationKey.Error02_AmbigousRequestTryUpdateClient;
				case ServerError.REST_CODE_500: return LocalizationKey.Error08_WrongClientVersionTryUpdate;
				case ServerError.FAILED_GET_ORGANIZATIONS_BY_MEMBER: return LocalizationKey.Error08_WrongClientVersionTryUpdate;
				case ServerError.ERROR_INVALID_INPUT: return LocalizationKey.Error03_SomethingWentWrongTryLater;
				case ServerError.EMAIL_NOT_FOUND: return LocalizationKey.Error17_UserNotFound;
				case ServerError.EMAIL_ALREADY_EXIST: return LocalizationKey.Error18_NameIsTaken;
				case ServerError.USER_DISABLED: return LocalizationKey.Error20_CurrentUserFrozen;
				case ServerError.MISSED_AGREEMENTS: return LocalizationKey.Error61_UserNotAcceptedLicenseAreement;
				case ServerError.ERROR_EMPTY_INPUT: return LocalizationKey.Error62_MessageCantBeEmpty;
				case ServerError.ORGANIZATION_FROZEN: return LocalizationKey.Error32_CurrentOrganisationFrozen;
				case ServerError.NOT_FOUND: return LocalizationKey.Error02_AmbigousRequestTryUpdateClient;
				case ServerError.SESSION_EXPIRED: return LocalizationKey.Error01_AnAmbigousTryLater;
				case ServerError.ACCESS_DENIED: return LocalizationKey.Error06_AccessDeniedContactAdmin;
				case ServerError.INCORRECT_PASSWORD: return LocalizationKey.Error05_IncorrectPassword;
                case ServerError.QR_CODE_IS_INVALID: return LocalizationKey.Error99_QRError;
                case ServerError.OLD_PASSWORD_IS_INVALID: return LocalizationKey.Error100_OldPasswordIsNotValid;
				// Every ServerError value not listed above, whatever its meaning, ends up with
				// this single fallback key.
				default: return LocalizationKey.Error23_ShitHappens;
			}
		}
	}
}
