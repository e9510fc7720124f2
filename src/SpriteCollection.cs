/*
 * Sprites looked up by string key. Values returns the runtime dictionary, which OnAfterDeserialize
 * rebuilds as a copy of _values, so edits through Values leave _values unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SpriteCollection", menuName = "Scriptable Objects/SpriteCollection")]
public class SpriteCollection : ScriptableObject
{

    [SerializeField]
    private Dictionary<string, Sprite> _values = new Dictionary<string, Sprite>();
    public Dictionary<string, Sprite> Values => RuntimeValues;
    private Dictionary<string, Sprite> RuntimeValues = new Dictionary<string, Sprite>();

    protected void OnAfterDeserialize()
    {
        RuntimeValues = new Dictionary<string, Sprite>(_values);
    }
}
