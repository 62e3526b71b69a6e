/*
 * Pointer event kinds grouped as drag, press, scroll and gestures, numbered implicitly from zero.
 */
namespace IxvoNo.Data.Enums
{
	public enum PointerEventTypes
	{
		BeginDrag, Drag, EndDrag,
		Down, Up, 
		Scroll,
		Click, DoubleClick, LongTap
	}
}
