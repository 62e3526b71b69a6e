/*
 * Wire form of a teammate with a user GUID, an e-mail and a name; it streams them in that order
 * and converts to DTS.TeamInfo.Teammate.
 */
using IxvoNo.Common.Stream;
using System;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;

namespace IxvoNo.API.Types
{
    public struct Teammate : IStreamable
    {
        public Guid userId;
        public string eMail;
        public string name;

        public void ReadFromStream(RawStream stream)
        {
            // The read order, GUID then e-mail then name, must match WriteToStream.
            userId = stream.ReadGuid();
            eMail = stream.ReadText();
            name = stream.ReadText();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteGuid(userId);
            stream.WriteText(eMail);
            stream.WriteText(name);
        }

        public DTS.TeamInfo.Teammate ToTeammate()
        {
            // Copies the three fields unchanged.
            return new DTS.TeamInfo.Teammate()
            {
                userId = this.userId,
                name = this.name,
                eMail = this.eMail,
            };
        }
    }
}
