/*
 * Enumerates ten client variants, numbered 0 through 9 in declaration order.
 */
namespace IxvoNo.Configuration
{
    public enum Client
    {
        Art,
        Dev,
        IxvoNo,
        AlleDex,
        GalbeRa,
        ElreTix,
        Expand,
        ExpandDev,
        Ultima,
        Player
    }
}
