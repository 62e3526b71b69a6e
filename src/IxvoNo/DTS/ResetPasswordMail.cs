/*
 * Fields of a password reset mail: recipient, sender, subject and two body parts.
 */
using System;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct ResetPasswordMail
    {
        public string userEMail;
        public string sender;
        public string subject;
        public string bodyTextBefore;
        public string bodyTextAfter;
    }
}
