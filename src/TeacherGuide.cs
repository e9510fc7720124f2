/*
 * Opens the teacher guide when the pointer is over the guide button, and closes it about two
 * seconds after the pointer leaves both the button and the panel. Each frame, while SetGuideable
 * has enabled guidance, it raycasts the UI under the mouse with this object's GraphicRaycaster and
 * matches hits by GameObject name. A coroutine counts the hide timer down, and the hover check
 * keeps resetting it to 2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class TeacherGuide : MonoBehaviour
{
    public GameObject viewGuide;
    public TeacherGuidePanel teacherGuidePanel;

    GraphicRaycaster m_Raycaster;
    PointerEventData m_PointerEventData;
    EventSystem m_EventSystem;
    /// <summary>
    /// Seconds left before the open guide hides. It is reset to 2 on every frame the pointer is
    /// over the button or the panel.
    /// </summary>
    private int countDownHide = 2;
    bool checkGuide = false;

    void Start()
    {
        m_Raycaster = GetComponent<GraphicRaycaster>();
        // Both components are looked up on this same object, so it is expected to carry a
        // GraphicRaycaster and an EventSystem.
        m_EventSystem = GetComponent<EventSystem>();

        checkGuide = false;
    }

    public void SetGuideable(bool guide)
    {
        checkGuide = guide;
    }

    void Update()
    {
        if (checkGuide)
        {

            // While the guide is hidden, only the button opens it. The hide coroutine is started
            // only from this branch, once per opening.
            if (viewGuide.activeInHierarchy == false)
            {
                m_PointerEventData = new PointerEventData(m_EventSystem);
                m_PointerEventData.position = Input.mousePosition;

                List<RaycastResult> results = new List<RaycastResult>();
                m_Raycaster.Raycast(m_PointerEventData, results);
                foreach (RaycastResult result in results)
                {
                    if (result.gameObject.name == "GuideButton")
                    {
                        countDownHide = 2;
                        viewGuide.SetActive(true);
                        teacherGuidePanel.Show();
                        StartCoroutine(AutoHideTeacherGuide());
                        return;
                    }
                }

            }
            else
            {
                m_PointerEventData = new PointerEventData(m_EventSystem);
                m_PointerEventData.position = Input.mousePosition;

                List<RaycastResult> results = new List<RaycastResult>();
                m_Raycaster.Raycast(m_PointerEventData, results);
                foreach (RaycastResult result in results)
                {
                    // While the guide is shown the panel also counts as a hit, so moving from the
                    // button onto the panel keeps it open.
                    if (result.gameObject.name == "GuideButton" || result.gameObject.name == "GuidePanel")
                    {
                        countDownHide = 2;
                        return;
                    }
                }
            }
        }

    }

    IEnumerator AutoHideTeacherGuide()
    {
        // Ends once no hover has refreshed the counter for two one-second waits, then slides the
        // panel away and hides the view.
        while (countDownHide > 0)
        {
            yield return new WaitForSeconds(1);
            countDownHide--;
        }
        teacherGuidePanel.HideGuide();
        viewGuide.SetActive(false);

    }
}
