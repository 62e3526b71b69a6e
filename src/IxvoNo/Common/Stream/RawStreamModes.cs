/*
 * Names the two directions a raw stream can run: outbound and inbound.
 */
namespace IxvoNo.Common.Stream
{
    public enum RawStreamModes { OUTBOUND, INBOUND }
}
