/*
 * Serializable record of an email, grade id, student count and class name.
 */
using System;

[Serializable]
public class ChangeInformation
{
    public string email;
    public int grade_id;
    public int quantity_student;
    public string class_name;
}
