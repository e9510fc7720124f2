/*
 * Keeps a pool of item views for a list of data objects. Setting DataSource calls Repaint. Repaint
 * hides every pooled item, shows again the items already bound to objects still in the list, and
 * binds the remaining objects to unused pooled items or to new prefab instances under attachment.
 * Objects are matched by reference. Each item's Index is the object's position in DataSource, and
 * every item shares this list's onDataAction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BaseAnswersList<TItem, TData> : MonoBehaviour where TItem : BaseAnswerItem<TData> where TData : class
{
    public List<UnityEventObject> onDataAction = new List<UnityEventObject>();
    private List<TData> _answerInfos = new List<TData>();
    private List<TItem> _items = new List<TItem>();
    public GameObject attachment;
    public TItem prefabItem;
    /// <summary>
    /// Maps each shown data object to its item. It is cleared and rebuilt on every Repaint.
    /// </summary>
    public Dictionary<TData, TItem> Item = new Dictionary<TData, TItem>();

    /// <summary>
    /// Returns the first item whose Data is the same reference and marks it as in use, or null if
    /// there is none. An item that was idle in the previous pass also gets ShowNewItem.
    /// </summary>
    public TItem ObtainItemExistData(TData pData)
    {
        foreach (TItem pItem in Items)
        {
            if (pItem.Data == pData)
            {
                pItem.Using = true;
                if (pItem.Dirty)
                    ShowNewItem(pItem);
                return pItem;
            }
        }
        return default(TItem);
    }

    /// <summary>
    /// Reuses the first item not in use; only when every item is taken is a new prefab instance
    /// created and added to the pool.
    /// </summary>
    public TItem ObtainItemNewData(TData pData, int index)
    {
        foreach (TItem pItem in Items)
        {
            if (!pItem.Using)
            {
                pItem.Index = index;
                pItem.Dirty = true;
                SetDataItem(pData, pItem);
                pItem.onDataAction = onDataAction;
                ShowNewItem(pItem);
                return pItem;
            }
        }
        TItem newItem = Instantiate(prefabItem, attachment.transform);
        newItem.Dirty = true;
        newItem.Index = index;
        SetDataItem(pData, newItem);
        ShowNewItem(newItem);
        newItem.onDataAction = onDataAction;
        Items.Add(newItem);
        return newItem;
    }
    public virtual void SetDataItem(TData pData, TItem pItem)
    {
        pItem.Data = pData;
    }
    public virtual void ShowNewItem(TItem pItem)
    {
    }

    public virtual List<TData> DataSource
    {
        get => _answerInfos;

        set
        {
            _answerInfos = value;
            Repaint();
        }
    }

    public List<TItem> Items
    {
        get => _items;

        set => _items = value;
    }

    public List<TItem> GetItemsActive()
    {
        return Items.FindAll(x => x.gameObject.activeSelf);
    }

    public void Repaint()
    {
        Item.Clear();
        foreach (TItem item in Items)
        {
            // Dirty records which items were idle in the last pass. Using is then cleared so that
            // this pass can claim items again.
            item.Dirty = !item.Using;
            item.Using = false;
            item.Hide();
        }
        List<TData> dataSource = new List<TData>();
        Dictionary<TData, int> indexDictionary = new Dictionary<TData, int>();
        for (int i = 0; i < DataSource.Count; i++)
        {
            // Adding the same object twice, or a null entry, throws here, so DataSource must hold
            // distinct, non-null objects.
            indexDictionary.Add(DataSource[i], i);
        }
        dataSource.AddRange(this.DataSource.ToArray());

        // Walks backward so that RemoveAt does not shift the indices still to be visited.
        // Afterwards, dataSource holds only the objects that had no bound item.
        for (int i = dataSource.Count - 1; i >= 0; i--)
        {
            TItem pItem = ObtainItemExistData(dataSource[i]);
            if (pItem)
            {
                if (!Item.ContainsKey(dataSource[i]))
                {
                    Item.Add(dataSource[i], pItem);
                }
                else
                {
                    Item[dataSource[i]] = pItem;
                }
                pItem.Index = indexDictionary[dataSource[i]];
                SetDataItem(dataSource[i], pItem);
                pItem.onDataAction = onDataAction;
                // IsItemEffect returning true passes false to Show, so a subclass can animate the
                // item in instead of showing it at once.
                pItem.Show(!IsItemEffect());
                pItem.Using = true;
                dataSource.RemoveAt(i);
            }
        }

        // Items matched above are already marked Using, so ObtainItemNewData cannot take them
        // back.
        for (int i = 0; i < dataSource.Count; i++)
        {
            TItem pItem = ObtainItemNewData(dataSource[i], indexDictionary[dataSource[i]]);
            if (!Item.ContainsKey(dataSource[i]))
            {
                Item.Add(dataSource[i], pItem);
            }
            else
            {
                Item[dataSource[i]] = pItem;
            }
            pItem.Show(!IsItemEffect());
            pItem.Using = true;
        }

        if (attachment)
        {
            ResortItem();
        }
    }

    public virtual bool IsItemEffect()
    {
        return false;
    }

    public virtual void ResortItem()
    {
        // Calls Reposition on each component of attachment that implements ILayoutGroup.
        foreach (ILayoutGroup layoutGroup in attachment.GetComponents<MonoBehaviour>().OfType<ILayoutGroup>())
        {
            layoutGroup.Reposition();
        }
    }
}
