/// <summary>
/// Holds the values of one sign-up request as a flat record of public fields, marked serializable
/// so the whole object can be converted at once.
/// </summary>
[System.Serializable]
public class SignUpData
{
    public string name;
    public string email;
    public string password;
    public string re_password;
    public string tel;
    /// <summary>
    /// The integer fields default to zero when left unset.
    /// </summary>
    public int role_id;
    public int quantity_student;
    public int grade_id;
    public int school_id;
    public int school_levels_id;
    public int district_id;
    public int province_id;
    public int area_id;
    public string class_name;
    public string license_key;
    public string device_id;
    public int ignore;
}
