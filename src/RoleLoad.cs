/*
 * RoleLoad is the reply form of a role; ToRole stores its options as JSON text, or null when none
 * came.
 */
using System;

using UnityEngine;

[Serializable]
public class RoleLoad
{
    public int id;
    public string name;
    public string display_name;
    public int permission_id;
    public RoleOption optional;

    public Role ToRole() => new(id, name, display_name, permission_id, optional == null ? null : JsonUtility.ToJson(optional));
}
