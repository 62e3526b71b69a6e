using System;
using IxvoNo.API;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Localization;
using IxvoNo.Network;

namespace IxvoNo.Extensions
{
    public static class ExceptionsLocalizator
    {
        public static LocalizationKey ExceptionToText(Exception ex)
        {
            switch (ex)
            {
                case ServerErrorException serverError: return serverError.Error.ToTextString();
                case DisconnectException _: return LocalizationKey.LossOfInternetConnection;
                case ErrorEmptyEmailException _: return LocalizationKey.ErrorEmptyEmail;
                case ErrorEmptyUserPasswordException _: return LocalizationKey.ErrorEmptyUserPassword;
                case NotFoundException _: return LocalizationKey.Error17_UserNotFound;
                case AlreadyExistsException _: return LocalizationKey.Error18_NameIsTaken;
                default: return LocalizationKey.Error23_ShitHappens;
            }
        }
    }
}
