/*
 * Moves UI focus when Tab or Return is pressed. With Shift held it goes left or up; otherwise it
 * goes right or down, using Unity's navigation lookups. With nothing selected, it picks the first
 * entry of Selectable.allSelectablesArray. When forms are set, focus moves only inside the form
 * that holds the current selection, so nothing happens with no selection or when the target lies
 * in another form.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabNavigation : MonoBehaviour
{
    public EventSystem eventSystem;
    public GameObject[] forms;

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Tab) && !Input.GetKeyDown(KeyCode.Return))
            return;

        Selectable current = null;
        // A selected object that is inactive in the hierarchy counts as no selection.
        if (eventSystem?.currentSelectedGameObject != null
            && eventSystem.currentSelectedGameObject.activeInHierarchy)
        {
            current = eventSystem.currentSelectedGameObject
                .GetComponent<Selectable>();
        }

        var next = FindNextSelectable(current);
        if (next == null) return;

        if (forms == null || forms.Length == 0)
        {
            next.Select();
            return;
        }

        if(current != null)
            Debug.Log($"Current is {current.name}");

        // Picks the first form whose transform is the current object's own transform or one of its
        // ancestors.
        var form = current == null ? null : forms.FirstOrDefault(x => current.transform.IsChildOf(x.transform));

        Debug.Log($"Form is {form?.name}");
        Debug.Log($"Next is {next?.name}");
        // Chỉ cho sang selectable thuộc cùng form
        if (form == null || !next.transform.IsChildOf(form.transform))
            return;

        next.Select();
    }


    private Selectable FindNextSelectable(Selectable current)
    {
        // Nếu chưa có current thì lấy cái đầu tiên
        if (current == null)
        {
            if (Selectable.allSelectableCount <= 0)
                return null;

            return Selectable.allSelectablesArray.FirstOrDefault();
        }

        // Shift+Tab → lùi (trái/lên)
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            // Left is tried first, and up is used only when nothing lies to the left.
            return current.FindSelectableOnLeft() ?? current.FindSelectableOnUp();
        }

        // Tab → tiến (phải/xuống)
        return current.FindSelectableOnRight() ?? current.FindSelectableOnDown();
    }
}
