/*
 * Generic base view for a pooled entry that carries one data object. It tracks whether the entry
 * is in use or newly assigned and where it sits, forwards actions to onDataAction by index, and
 * shows or hides by switching its GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseItem<T> : MonoBehaviour where T : class
{
    [SerializeField]
    private T data;
    public bool Using { get; set; }
    public T Data
    {
        get => data;

        // Setting Data goes through the virtual SetData, so subclass overrides also run for the
        // property.
        set => SetData(value);
    }
    public bool Dirty { get; set; } = false;
    public int Index { get; set; }

    public List<UnityEventObject> onDataAction = new List<UnityEventObject>();

    public virtual void SetData(T data)
    {
        this.data = data;
    }

    public virtual void ExecuteFirst()
    {
        ExecuteIndex(0);
    }
    public void ExecuteSecond()
    {
        ExecuteIndex(1);
    }

    public void ExecuteIndex(int index)
    {
        onDataAction[index].Invoke(Data);
    }
    public virtual void Show(bool imediately = true)
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
