/*
 * Reply form of a school; ToSchool copies all five fields into a School row.
 */
using System;

[Serializable]
public class SchoolLoad
{
    public int id;
    public string name;
    public string license_key;
    public int school_level_id;
    public int district_id;

    public School ToSchool() => new School(id, name, license_key, school_level_id, district_id);
}
