/*
 * An extension method that maps a failure to the localization key shown to the user. It tests the
 * exception's type in a fixed order. Server errors delegate to their own error value's key.
 */
using System;
using IxvoNo.API;
using IxvoNo.DTS.Localization;
using IxvoNo.Network;

namespace IxvoNo.DTS.Exceptions
{
    /// <summary>
    /// the text key that the UI shows for a failure
    /// </summary>
    public static class ExceptionsLocalizator
    {
        public static LocalizationKey ExceptionToText(this Exception ex)
        {
            // The is tests also match subclasses, and the first matching test wins.
            if (ex is ServerErrorException serverErrorException)
                return serverErrorException.Error.ToTextString();
            if (ex is NotFoundException)
                return LocalizationKey.IncorrectLoginData;
            if (ex is AlreadyExistsException)
                return LocalizationKey.Error18_NameIsTaken;
            if (ex is DisconnectException)
                return LocalizationKey.LossOfInternetConnection;
            if (ex is ErrorEmptyEmailException)
                return LocalizationKey.ErrorEmptyEmail;
            if (ex is ErrorEmptyUserPasswordException)
                return LocalizationKey.ErrorEmptyUserPassword;
            // Every other exception gets the generic error key. A null exception also lands here,
            // because each is test fails on null.
            return LocalizationKey.Error23_ShitHappens;
        }
    }
}
