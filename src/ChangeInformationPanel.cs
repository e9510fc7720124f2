using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

public class ChangeInformationPanel : MonoBehaviour
{
    public TMP_InputField oldGrade;
    public TMP_InputField oldNumber;
    public TMP_InputField oldClassName;
    public TMP_InputField newNumber;
    public TMP_InputField newClassName;
    public UISelect gradePicker;

    /// <summary>
    /// Taken once in Awake. Submit reads the email from AppManager again, while the local update
    /// after success writes to this object.
    /// </summary>
    private WELVARIOUser user;

    private void Awake() {
        AppManager app = Singleton<AppManager>.Instance;
        user = app.GetUser();
    }

    private void OnEnable() {
        // Load những thông tin cũ vào để hiển thị
        oldGrade.text = GradeRepository.Instance.FindOneById(user.grade_id)?.name ?? "";
        oldNumber.text = user.quantity_student.ToString();
        oldClassName.text = user.class_name;

        // Hiện lớp.
        Grade grade = GradeRepository.Instance.FindOneById(user.grade_id);
        // When the current grade is unknown, every grade is offered. Otherwise only grades of the
        // same school level are offered.
        List<Grade> sources = grade == null ? GradeRepository.Instance.FindAll()
            : GradeRepository.Instance.FindAll(x => x.id_school_levels == grade.id_school_levels);

        gradePicker.SetOptions(sources.ToList().Select(x => {
            return new UISelect.Option { Value = x.id, Label = x.name };
        }).ToList());

        // Runs after SetOptions so the picker can select the current grade among the new options.
        gradePicker.SetValue(user.grade_id);
    }

    public void Submit() {
        // Kiểm tra người dùng đã nhập sĩ số hay chưa.
        string newNumber = StringUtil.SmartTrim(this.newNumber.text);
        if (newNumber.Length == 0) {
            Singleton<ToastManager>.Instance.Show("Bạn chưa nhập sĩ số lớp");
            this.newNumber.Select();
            return;
        }

        // Kiểm tra người dùng đã nhập tên lớp hay chưa.
        string newClassName = StringUtil.SmartTrim(this.newClassName.text);
        if (newClassName.Length == 0) {
            Singleton<ToastManager>.Instance.Show("Bạn chưa nhập tên lớp");
            this.newClassName.Select();
            return;
        }

        // Kiểm tra sĩ số lớp là số nguyên.
        if (!int.TryParse(newNumber, out int quantityStudent)) {
            Singleton<ToastManager>.Instance.Show("Sĩ số lớp phải là số nguyên");
            this.newNumber.Select();
            return;
        }

        // Gửi tín hiệu thay đổi thông tin lên server.
        ChangeInformation info = new ChangeInformation {
            class_name = newClassName,
            email = Singleton<AppManager>.Instance.GetUser().email,
            grade_id = gradePicker.GetValue<int>(),
            quantity_student = quantityStudent
        };

        StartCoroutine(ChangeInformation(info));
    }

    private IEnumerator ChangeInformation(ChangeInformation data) {
        HttpUtil.RequestWaiter<HttpResponse<UserLoad>> accountLoader =
            new HttpUtil.RequestWaiter<HttpResponse<UserLoad>>("/updateTeacherInfo", 
                new HttpUtil.SendRequestOptions {
                    Data = data,
                    Method = HttpUtil.HttpMethod.POST,
                    Timeout = 10
                });

        yield return accountLoader;

        HttpResponse<UserLoad> result = accountLoader.ResponseData;

        // Kiểm tra kết nối tới server có bị sai hay không (lỗi khi request)
        if (accountLoader.Result.Error || result == null) {
            Debug.LogError("UpdateTeacherInfo error: " + accountLoader.Result.Message);
            Debug.LogError(
                string.Format("Response code: {0}", accountLoader.Result.Code));
            Debug.LogError("Full error: " + JsonUtility.ToJson(accountLoader.Result));
            Singleton<ToastManager>.Instance.Show("Xảy ra lỗi khi đổi thông tin, " + 
                "vui lòng kiểm tra kết nối.");
            yield break;
        }

        // Kiểm tra phản hồi từ server gửi về.
        if (result.code != 0) {
            Singleton<ToastManager>.Instance.Show(result.message);
            yield break;
        }

        // Thay đổi thông tin ở local, vì người dùng có thể Export dữ liệu sẽ bị sai lệch dữ liệu
        user.class_name = data.class_name;
        user.grade_id = data.grade_id;
        user.quantity_student = data.quantity_student;

        // The local copy is persisted only after the server accepted the change. This keeps the
        // two from diverging.
        WELVARIOUserRepository.Instance.Update(user);

        // Tải lại Scene Sign-In.
        SceneManager.LoadScene("SignInScene");
    }

    public void QuickClose() {
        // Kills tweens whose id is this GameObject without completing them. Zero scale matches the
        // closed state that the open tween scales up from.
        DOTween.Kill(gameObject, false);
        transform.localScale = Vector3.zero;
        gameObject.SetActive(false);
    }
}
