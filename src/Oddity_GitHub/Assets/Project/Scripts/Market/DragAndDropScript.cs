using UnityEngine;
using UnityEngine.EventSystems;

//Toolkit slot: pointer down starts dragging its tool
public class DragAndDropScript : MonoBehaviour, IPointerDownHandler
{
    public OddityDelegate.VoidFn OnDownEvent;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (OnDownEvent != null)
        {
            OnDownEvent();
        }
    }
}
