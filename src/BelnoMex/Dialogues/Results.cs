/*
 * Dialogue outcomes; Accept and Decline share values with Yes and No, so they compare equal to
 * them.
 */
namespace BelnoMex.Dialogues
{
    public enum Results
    {
        None,
        NoAnswer = 1,
        Yes = 10,
        No = 20,
        Accept = Yes,
        Decline = No
    }
}
