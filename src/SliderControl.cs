using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Raised when a slider drag begins.
/// </summary>
public delegate void BeginSliderDragEventHandler();
/// <summary>
/// Raised when a slider drag ends, with the final value.
/// </summary>
public delegate void EndSliderDragEventHandler(float val);

/// <summary>
/// Sits on a timeline Slider and reports drags of its handle: BeginDrag when one starts, EndDrag
/// with the slider's value when it is released.
/// </summary>
public class SliderDrag : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public event BeginSliderDragEventHandler BeginDrag;
    public event EndSliderDragEventHandler EndDrag;

    public void OnBeginDrag(PointerEventData eventData)
    {
        BeginDrag?.Invoke();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        EndDrag?.Invoke(GetComponent<Slider>().value);
    }
}
