/*
 * Shared enums for user roles, answer sorting, lesson states, lesson part kinds and game kinds.
 * Each InspectorName attribute sets the label Unity's inspector shows for that member instead of
 * the identifier.
 */
using Michsky.MUIP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public enum UserPermission
{
    [InspectorName("Quản trị viên")]
    ADMIN,

    [InspectorName("Trưởng khoa, ban")]
    LEADER,

    [InspectorName("Giáo vụ")]
    TEACHER,

    /// <summary>
    /// The explicit 4 leaves 3 unused: ADMIN is 0, LEADER 1 and TEACHER 2, and every implicit
    /// member after this counts up from 4.
    /// </summary>
    [InspectorName("Tùy chọn phân quyền")]
    CUSTOM = 4,

    [InspectorName("Học sinh")]
    STUDENT,
    /// <summary>
    /// Alias with the same value, 5, as STUDENT, so both names compare equal; the next member,
    /// SCHOOL_MANAGER, counts on from it and gets 6.
    /// </summary>
    Student = STUDENT,

    [InspectorName("Quản lý trường")]
    SCHOOL_MANAGER,

    [InspectorName("Dùng thử")]
    TRIAL,

    [InspectorName("Quản trị hệ thống")]
    ROOT,

    [InspectorName("Quản trị Sở/Phòng giáo dục")]
    AdminGD,

    [InspectorName("Người dùng")]
    USER,

    [InspectorName("Toàn quyền")]
    FULLCONTROL
}

public enum Sorting  //sắp xếp đáp án
{
    NONE,
    ALPHABETIC,
    HORIZONTAL,
    VERTICAL,
    CUSTOM
}

public enum LessonState
{
    LOCKED,
    AVAILABLE,
    COMPLETED,
    PRIVATE
}

/// <summary>
/// Implicit values run 0 to 7 in declaration order, INTRO through PHOTO_SLIDE_VIDEO.
/// </summary>
public enum LessonPartType  //phần học - render giao diện
{
    [InspectorName("Intro")]
    INTRO,

    [InspectorName("Khẩu hiệu")]
    BEGIN,

    [InspectorName("Trình chiếu hình ảnh")]
    PHOTO_SLIDE,

    [InspectorName("Trình chiếu video")]
    VIDEO_STORY,

    [InspectorName(" Trò chơi")]
    QUIZ_GAME,

    [InspectorName("Kết thúc bài học")]
    OUTTRO,

    [InspectorName("Thông tin kỷ lục")]
    CREDIT,

    [InspectorName("Trình chiếu hình ảnh + video (Lifesegas)")]
    PHOTO_SLIDE_VIDEO,
}

/// <summary>
/// Implicit values run 0 to 11 in declaration order, so moving a member changes the number of every
/// member after it.
/// </summary>
public enum GameType  //loại trò chơi
{
    [InspectorName("Bình chọn")]
    TOUCH_TO_VOTE,

    [InspectorName("Chọn xe")]
    TOUCH_THE_CAR,

    [InspectorName("Chọn người")]
    TOUCH_THE_CHILD,

    [InspectorName("Chọn bối cảnh")]
    TOUCH_THE_SHAPE,

    [InspectorName("Vòng quay may mắn")]
    WHEEL_FORTUNE,

    [InspectorName("Tìm cột/Đáp án")]
    FIND_COLUM_ANSWER,

    [InspectorName("Tìm hình ảnh Cuối cùng")]
    FIND_THE_FINAL_PICTURE,

    [InspectorName("Trò TNDS")]
    TNDS,

    [InspectorName("Trò Chiếc chìa khóa vàng")]
    TNKS,

    [InspectorName("Quizz KTAT")]
    QUIZ_KS,

    [InspectorName("Quizz MN")]
    QUIZ_MN,

    [InspectorName("Quizz Âm nhạc")]
    QUIZ_MUSIC
}
