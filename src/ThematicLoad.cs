/*
 * Reply form of a thematic; ToThematic stores education_state_id as school_level and @checked as
 * is_checked.
 */
using System;

[Serializable]
public class ThematicLoad
{
    public int id;
    public string name;
    public string description;
    public int education_state_id;
    public bool @checked;
    public bool visible;

    public Thematic ToThematic() => new(id, name, description, education_state_id, visible, @checked);
}
