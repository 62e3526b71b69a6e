// Stands in for the IxvoNo server: a mail it "sends", written as mail.json into a folder of outbox/.
using System;
using System.Collections.Generic;

namespace IxvoNo.Server.Model
{
    public class OutboxMail
    {
        /// <summary>ResetPassword, Screenshot, SummaryReport or SystemLog.</summary>
        public string Kind;
        /// <summary>UTC, ISO 8601.</summary>
        public string Time = DateTime.UtcNow.ToString("o");
        public string Sender;
        /// <summary>Recipients as the client gave them (or the user's e-mail), separated as given.</summary>
        public string To;
        public string Subject;
        public string Body;
        /// <summary>File names of the attachments, in the same folder as mail.json.</summary>
        public List<string> Attachments = new List<string>();
        /// <summary>Further fields of the request (summary report options, products, localization JSON, ...).</summary>
        public Dictionary<string, object> Details = new Dictionary<string, object>();
    }
}
