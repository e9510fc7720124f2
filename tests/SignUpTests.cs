/*
 * Covers the sign-up panel: registering a teacher, end-edit checks, the order of register checks
 * and Tab focus. OpenPanel starts online and opens the panel from the sign-in screen. Type sets a
 * field and raises onEndEdit itself, so the panel's end-edit check runs as if the user had left
 * the field. PickWard fills the ward autocomplete and switches on the offered row; FillIn sets the
 * remaining fields to values that pass; EnterSchoolCode types into the dialog's code boxes.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class SignUpTests
{
    static (Host host, SignUpPanel panel) OpenPanel()
    {
        var host = Host.Online();
        Host.Active<SignInScene>().OnRegisterClick();
        host.Run(0.1);
        return (host, Host.Active<SignUpPanel>());
    }

    static void Type(TMP_InputField input, string text)
    {
        input.text = text;
        input.onEndEdit.Invoke(text);
    }

    /// <summary>
    /// Waits at most 5 s; the toast text is the failure message.
    /// </summary>
    static void ExpectToast(Host host, string toast) => Assert.True(host.RunUntil(() => Host.Toast == toast, 5), toast);

    /// <summary>Types part of the ward's name without accents and picks the offered row.</summary>
    static void PickWard(Host host, SignUpPanel panel, string typed, string ward)
    {
        panel.wardAutocomplete.SelectInput();
        panel.wardAutocomplete.SelectedText = typed;
        host.Run(0.5);
        // The suggestion row is taken as the active Toggle, and its label is checked before it is
        // switched on.
        var offered = Host.Active<Toggle>();
        Assert.Equal(ward, offered.GetComponentInChildren<TMP_Text>().text);
        offered.isOn = true;
        host.Run(0.1);
    }

    static void FillIn(SignUpPanel panel, string email)
    {
        panel.schoolLevelPicker.SetValue(1);
        panel.gradePicker.SetValue(19);
        Type(panel.teacherNameInput, "Trần Thị Bình");
        Type(panel.emailInput, email);
        Type(panel.telInput, "0987654321");
        Type(panel.passwordInput, "matkhau456");
        Type(panel.rePasswordInput, "matkhau456");
        Type(panel.studentNumInput, "32");
        Type(panel.classNameInput, "2B");
    }

    static void EnterSchoolCode(string code)
    {
        var boxes = Host.Active<LicenseKey>().inputFields;
        // One character per box and blanks past the code's end, so "ABCDE" fills five boxes and ""
        // clears them all.
        for (var i = 0; i < boxes.Count; i++) boxes[i].text = i < code.Length ? code[i].ToString() : "";
    }

    [Fact]
    public void RegisteringThroughThePanelSignsTheNewTeacherIn()
    {
        var (host, panel) = OpenPanel();
        panel.provincePicker.SetValue(2);
        panel.provincePicker.SetValue(1);
        // The second pick, typed without accents, replaces the first, and it is the one the dialog
        // shows.
        PickWard(host, panel, "Phường Hoàn Kiếm", "Phường Hoàn Kiếm");
        PickWard(host, panel, "dong anh", "Xã Đông Anh");
        // Ticks make the address differ on each run.
        var email = "gv" + DateTime.Now.Ticks + "@school.example";
        FillIn(panel, email);
        panel.OnRegisterClick();
        host.Run(0.1);

        var dialog = Host.Active<RegisterDialog>();
        Assert.Equal("Trần Thị Bình", dialog.teacherNameLabel.text);
        Assert.Equal(email, dialog.emailLabel.text);
        Assert.Equal("Lớp 2", dialog.gradeLabel.text);
        Assert.Equal("Trường Tiểu học Đông Anh", dialog.schoolLabel.text);
        Assert.Equal("Xã Đông Anh - Hà Nội", dialog.addressLabel.text);

        // An eight-character code that the server rejects keeps the dialog open with a toast.
        EnterSchoolCode("ABCDEFGH");
        dialog.OnRegisterClick();
        ExpectToast(host, "Mã trường không tồn tại hoặc đã hết hạn.");

        // With the code boxes empty, registering goes through and signs the new teacher in.
        EnterSchoolCode("");
        dialog.OnRegisterClick();
        Assert.True(host.RunUntil(() => Engine.ActiveScene == "HomeScene" && Host.Active<HomeScene>()?.username.text == "Trần Thị Bình"));
        Assert.Equal(email, AppManager.Instance.GetUser().email);
    }

    [Fact]
    public void EndEditChecksGiveTheirToasts()
    {
        var (host, panel) = OpenPanel();
        // A password is set first so that the re-entered password can be checked against it.
        Type(panel.passwordInput, "matkhau456");
        // Each row runs one end-edit check; the phone rows fail on length, on the leading digit
        // and on a letter, in that order.
        foreach (var (input, text, toast) in new[]
        {
            (panel.teacherNameInput, "  An  ", "Tên phải có ít nhất 6 chữ cái."),
            (panel.emailInput, "binh@", "Định dạng email không hợp lệ."),
            (panel.passwordInput, "abc", "Mật khẩu phải có ít nhất 6 chữ cái."),
            (panel.rePasswordInput, "abc", "Nhập lại mật khẩu phải có ít nhất 6 chữ cái."),
            (panel.rePasswordInput, "matkhau457", "Nhập lại mật khẩu không chính xác."),
            (panel.telInput, "098765432", "Số điện thoại có 10 hoặc 11 chữ số."),
            (panel.telInput, "9876543210", "Số điện thoại bắt đầu bằng số 0."),
            (panel.telInput, "098765432a", "Định dạng số điện thoại không hợp lệ."),
            (panel.studentNumInput, " ", "Số lượng học sinh không được để trống."),
            (panel.studentNumInput, "ba mươi", "Số lượng học sinh phải là số nguyên."),
            (panel.studentNumInput, "101", "Nhập lại số lượng học sinh (từ 1 đến 100)."),
        })
        {
            Type(input, text);
            ExpectToast(host, toast);
        }
    }

    [Fact]
    public void RegisterStopsAtTheFirstMissingFieldAndChecksTheCodeLength()
    {
        var (host, panel) = OpenPanel();
        panel.OnRegisterClick();
        ExpectToast(host, "Chưa nhập Xã, Phường!");
        PickWard(host, panel, "hoan kiem", "Phường Hoàn Kiếm");
        // Each click shows the toast for the first field still failing, and only then is that
        // field set, so the next click reaches the next check; mismatched and non-numeric values
        // make the later checks fail once before they pass.
        foreach (var (input, text, toast) in new[]
        {
            (panel.teacherNameInput, "Trần Thị Bình", "Chưa nhập tên!"),
            (panel.emailInput, "binh@school.example", "Chưa nhập email!"),
            (panel.telInput, "0987654321", "Chưa nhập số điện thoại!"),
            (panel.passwordInput, "matkhau456", "Chưa nhập mật khẩu!"),
            (panel.rePasswordInput, "matkhau457", "Chưa nhập xác nhận mật khẩu!"),
            (panel.rePasswordInput, "matkhau456", "Nhập lại mật khẩu không chính xác!"),
            (panel.studentNumInput, "ba", "Chưa nhập số lượng học sinh!"),
            (panel.studentNumInput, "500", "Số lượng học sinh phải là số nguyên!"),
            (panel.classNameInput, "2B", "Chưa nhập tên lớp!"),
        })
        {
            panel.OnRegisterClick();
            ExpectToast(host, toast);
            // Set without raising onEndEdit, so only the register checks see the value.
            input.text = text;
        }
        panel.OnRegisterClick();
        host.Run(0.1);
        // Five characters fail the code check inside the dialog.
        EnterSchoolCode("ABCDE");
        Host.Active<RegisterDialog>().OnRegisterClick();
        ExpectToast(host, "Mã trường không hợp lệ.");
    }

    [Fact]
    public void TabMovesTheFocusToTheNextFieldOfTheForm()
    {
        var (host, panel) = OpenPanel();
        // Tab from the phone field must move focus to the password field.
        panel.telInput.Select();
        UnityEngine.Input.PressKey(UnityEngine.KeyCode.Tab);
        host.Run(0.1);
        Assert.Equal(panel.passwordInput.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
    }
}
