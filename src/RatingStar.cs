/*
 * Displays one of two star images according to active, refreshing when enabled and on SetActive,
 * and reports its own index through onClick when OnClick is called.
 */
using UnityEngine;
using UnityEngine.Events;

public class RatingStar : MonoBehaviour
{
    public GameObject filledStar;
    public GameObject emptyStar;
    public bool active;
    public int index;
    public UnityEvent<int> onClick;

    private void OnEnable()
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        filledStar.SetActive(active);
        emptyStar.SetActive(!active);
    }

    public void OnClick()
    {
        onClick?.Invoke(index);
    }

    public void SetActive(bool active)
    {
        this.active = active;
        UpdateUI();
    }
}
