using System;

[Serializable]
public class UserLoad
{
    public int id;
    public string email;
    public string name;
    public string tel;
    public int school_id;
    public int grade_id;
    public int quantity_student;
    public int role_id;
    public int download;
    public string created_at;
    public string updated_at;
    public string last_login;
    public string IP;
    public string license_key;
    public string token;
    public string class_name;
    public int status_change_grade;
    public AssetController assets_background;
    public AssetController assets_music;

    /// <summary>
    /// id, status_change_grade and the two asset controllers are not passed on. status_change_grade
    /// ends up 0 in the new WELVARIOUser.
    /// </summary>
    public WELVARIOUser ToWELVARIOUser() => new(email, name, tel, school_id, grade_id, quantity_student, role_id, download,
        created_at, updated_at, last_login, IP, license_key, token, class_name);
}
