namespace BelnoMex.Dialogues
{
    public enum Results
    {
        NoAnswer,
        Accept,
        Decline
    }
}
