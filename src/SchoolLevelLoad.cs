/*
 * SchoolLevelLoad is the reply form of a school level; ToSchoolLevel copies its names and versions
 * into a SchoolLevel.
 */
using System;

[Serializable]
public class SchoolLevelLoad
{
    public int id;
    public string name;
    public string intro;
    public string intro_version;
    public long intro_size;
    public string begin;
    public string begin_version;
    public long begin_size;
    public string chapter;
    public string chapter_version;
    public long chapter_size;
    public string outro;
    public string outro_version;
    public long outro_size;
    public string credit;
    public string credit_version;
    public long credit_size;

    /// <summary>
    /// The five *_size values are not carried over, as SchoolLevel has no place for them.
    /// </summary>
    public SchoolLevel ToSchoolLevel() => new SchoolLevel(id, name, intro, intro_version, begin, begin_version, chapter,
        chapter_version, outro, outro_version, credit, credit_version);
}
