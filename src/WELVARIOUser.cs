/*
 * WELVARIOUser is the stored user row, keyed by email, holding contact, school, grade, role,
 * license and token data. The full constructor fills these fields but leaves status_change_grade
 * at 0 and lessons null.
 */
using System;
using SQLite;
using UnityEngine;

[Serializable]
public class WELVARIOUser : IComparable<WELVARIOUser>
{
    //Table User
    [PrimaryKey]
    public string email { get; set; }
    public string class_name { get; set; }
    public string name { get; set; }
    public string tel { get; set; }
    public int school_id { get; set; }
    public int grade_id { get; set; }
    public int quantity_student { get; set; }
    public int role_id { get; set; }
    public int download { get; set; }
    public string created_at { get; set; }
    public string updated_at { get; set; }
    public string last_login { get; set; }
    public string IP { get; set; }
    public string license_key { get; set; }
    public string token { get; set; }
    public int status_change_grade { get; set; }
    public string lessons { get; set; }

    public WELVARIOUser()
    {
    }

    public WELVARIOUser(string email, string name, string tel, int schoolId, int gradeId, int quantityStudent, int roleId,
        int download,
        string createdAt, string updatedAt, string lastLogin, string ip, string licenseKey, string token, string class_name)
    {
        this.email = email;
        this.name = name;
        this.tel = tel;
        school_id = schoolId;
        grade_id = gradeId;
        quantity_student = quantityStudent;
        role_id = roleId;
        this.download = download;
        created_at = createdAt;
        updated_at = updatedAt;
        last_login = lastLogin;
        IP = ip;
        license_key = licenseKey;
        this.token = token;
        this.class_name = class_name;
    }

    /// <summary>
    /// Compares emails only for equality: 0 when they match and 1 otherwise.
    /// </summary>
    public int CompareTo(WELVARIOUser other)
    {
        if (email != other.email)
        {
            return 1;
        }

        return 0;
    }
}
