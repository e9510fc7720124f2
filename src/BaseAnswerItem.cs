/*
 * Base view for one pooled answer entry. It holds a data object, flags for whether it is in use or
 * newly assigned, and its position. Clicks are forwarded to the shared onDataAction callbacks by
 * index, and Show and Hide only switch the GameObject on or off.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseAnswerItem<T> : MonoBehaviour where T : class
{
    [SerializeField]
    private T data;
    public bool Using { get; set; }
    public T Data
    {
        get => data;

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

    /// <summary>
    /// The index must be inside onDataAction, so ExecuteFirst needs one entry and ExecuteSecond
    /// needs two.
    /// </summary>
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
