/*
 * Shows a custom cursor texture while the pointer is over this element and restores the system
 * cursor when it leaves. The pressed flag is static and shared by every instance, so during any
 * press no instance changes the cursor; dragging out of an element keeps its cursor until the
 * press ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoNo.uGUIForms
{
  public class MouseCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
  {
    public Texture2D CustomMouseCursor;
    private bool pointerIsInArea;
    private static bool pointerIsPressed;

    public void OnPointerEnter(PointerEventData eventData)
    {
      this.pointerIsInArea = true;
      this.SetCursor();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      this.pointerIsInArea = false;
      this.SetCursor();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      MouseCursor.pointerIsPressed = false;
      this.SetCursor();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      MouseCursor.pointerIsPressed = true;
      this.SetCursor();
    }

    private void SetCursor()
    {
      // Unity's object test treats a missing texture as false, and the cursor is then left alone.
      if (!this.CustomMouseCursor || MouseCursor.pointerIsPressed)
        return;
      // The hotspot is the texture's center: a 32x32 texture gets (16, 16).
      if (this.pointerIsInArea)
        Cursor.SetCursor(this.CustomMouseCursor, new Vector2(this.CustomMouseCursor.width >> 1, this.CustomMouseCursor.height >> 1), CursorMode.Auto);
      else
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
  }
}
