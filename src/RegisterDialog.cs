/*
 * Shows a confirmation dialog with the sign-up details, reads a license key and posts the
 * registration. Show fills the labels and keeps the sign-up data. OnRegisterClick checks the key
 * and starts SendRegister, which adds device fields, sends the request and, on success, stores the
 * user, makes it current and raises onCompeleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RegisterDialog : MonoBehaviour
{
    public TMP_Text teacherNameLabel;
    public TMP_Text emailLabel;
    public TMP_Text telLabel;
    public TMP_Text classNameLabel;
    public TMP_Text gradeLabel;
    public TMP_Text studentNumLabel;
    public TMP_Text roleLabel;
    public TMP_Text schoolLabel;
    public TMP_Text addressLabel;
    public LicenseKey licenseKey;

    public UnityEvent<WELVARIOUser, UserLoad> onCompeleted;


    private SignUpData _signUpData;

    public void Show(PreSignUpEvent data)
    {
        _signUpData = data.SignUpData;

        teacherNameLabel.text = data.SignUpData.name;
        emailLabel.text = data.SignUpData.email;
        telLabel.text = data.SignUpData.tel;
        classNameLabel.text = data.SignUpData.class_name;

        gradeLabel.text = data.Grade?.name ?? "";
        studentNumLabel.text = data.SignUpData.quantity_student.ToString("N0");
        roleLabel.text = data.Role?.name ?? "";
        schoolLabel.text = data.School?.name ?? "";
        // Empty names are dropped before the join. With both names the label reads "District -
        // Province", with one name it shows that name alone, and with neither it is empty.
        addressLabel.text = string.Join(" - ",
            (new List<string> { data.District?.name ?? "", data.Province?.name ?? "" }).Where(x => !StringUtil.IsNullOrEmpty(x)));

        gameObject.SetActive(true);

        // The key boxes are cleared each time the dialog opens.
        licenseKey.Reset();
    }

    public void OnBackClick()
    {
        gameObject.SetActive(false);
    }

    public void OnRegisterClick()
    {
        _signUpData.license_key = licenseKey.GetText()?.ToUpper();
        // An empty key is accepted. Any other key must be exactly eight characters after trimming
        // and uppercasing.
        if (!StringUtil.IsNullOrEmpty(_signUpData.license_key) && _signUpData.license_key.Length != 8)
        {
            ToastManager.Instance.Show("Mã trường không hợp lệ.");
            return;
        }

        StartCoroutine(SendRegister());
    }

    private IEnumerator SendRegister()
    {
        _signUpData.device_id = SystemInfo.deviceUniqueIdentifier;
        // ignore is 0 when the app checks devices and 1 otherwise.
        _signUpData.ignore = AppManager.Instance.IsCheckDevice() ? 0 : 1;
        var waiter = new HttpUtil.RequestWaiter<SignUpResponse>("/register", new HttpUtil.SendRequestOptions()
        {
            Data = _signUpData,
            Method = HttpUtil.HttpMethod.POST
        });
        yield return waiter;
        var responseData = waiter.ResponseData;
        // A transport error and a missing body show the same toast. A nonzero code shows the
        // server's own error text instead.
        if (waiter.Result.Error || responseData == null)
        {
            ToastManager.Instance.Show("Xảy ra lỗi khi gửi đăng ký, vui lòng kiểm tra kết nối.");
            yield break;
        }

        if (responseData.code != 0)
        {
            ToastManager.Instance.Show(responseData.error);
            yield break;
        }

        // The user is merged with any stored row of the same email before it becomes the app's
        // current user.
        var welvarioUser = WELVARIOUserRepository.Instance.AddUser(responseData.data.ToWELVARIOUser());
        AppManager.Instance.SetUser(welvarioUser);
        AppManager.Instance.connectionInternet = true;
        onCompeleted?.Invoke(welvarioUser, responseData.data);
    }
}
