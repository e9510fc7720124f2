/*
 * Drives a Unity sign-up form: province, school level, grade and school pickers are filled from
 * repository singletons, and a ward autocomplete resolves typed or chosen text to a district of
 * the selected province. The choices cascade: a province change clears the district, a district or
 * school level change reloads schools, and a school level change also reloads grades. End-edit
 * handlers show a toast on bad input, while the register handler rechecks the fields in a fixed
 * order, builds the sign-up data with fallback ids and raises an event. The chosen district sits
 * in a private field shared by the ward handlers, school loading and registration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class SignUpPanel : MonoBehaviour
{
    public UISelect provincePicker;
    public UISelect gradePicker;
    public UISelect schoolLevelPicker;
    public UISelect schoolPicker;
    public TMP_InputField classNameInput;
    public TMP_InputField emailInput;
    public TMP_InputField passwordInput;
    public TMP_InputField rePasswordInput;
    public TMP_InputField telInput;
    public TMP_InputField teacherNameInput;
    public TMP_InputField studentNumInput;
    public UIAutocomplete wardAutocomplete;

    /// <summary>
    /// Raised only by OnRegisterClick after all its checks pass; the event carries the data plus
    /// the looked-up role, province, grade, district and school, where every entity but the
    /// district may be null.
    /// </summary>
    public UnityEvent<PreSignUpEvent> OnPreSignUp;

    /// <summary>
    /// District resolved from the ward input; null means none is chosen. It is set only on an exact
    /// match in OnWardSelected or LoadDistricts, and cleared when the ward text is edited or the
    /// province changes.
    /// </summary>
    private District _district;
    /// <summary>
    /// One-shot flag that makes the next OnWardTextChanged call return without clearing or
    /// reloading, so a text reset from code is not treated as typing.
    /// </summary>
    private bool _unloadDistricts;

    // Start는 첫 프레임 업데이트 전에 호출됩니다.
    private void Start()
    {
        provincePicker.SetOptions(ProvinceRepository.Instance.FindAll().Select(x => new UISelect.Option { Value = x.id, Label = x.name }).ToList());
        schoolLevelPicker.SetOptions(
            SchoolLevelRepository.Instance.FindAll().Select(
                x => new UISelect.Option { Value = x.id, Label = x.name }
            ).ToList()
        );
        // With no school level chosen yet, this leaves the grade picker empty until
        // OnSchoolLevelChanged runs.
        LoadGrades();
    }

    /// <summary>
    /// 선택된 school level id에 따라, grade옵션을 초기화합니다
    /// </summary>
    private void LoadGrades()
    {
        int? schoolLevelId = schoolLevelPicker.GetValue<int?>();
        // Both null and 0 count as no selection and empty the grade list.
        if (!schoolLevelId.HasValue || schoolLevelId == 0)
        {
            gradePicker.SetOptions(new List<UISelect.Option>());
            return;
        }
        // Grade rows store their school level id as a string, so the id is converted before
        // comparing; level 3 matches rows whose id_school_levels is "3".
        string strSchoolLevelId = schoolLevelId.ToString();
        gradePicker.SetOptions(
            GradeRepository.Instance.FindAll(x => x.id_school_levels == strSchoolLevelId).Select(
                x => new UISelect.Option { Value = x.id, Label = x.name }
            ).ToList()
        );
    }

    /// <summary>
    /// 선택된 school level id에 따라, schools 옵션을 초기화합니다
    /// </summary>
    private void LoadSchools()
    {
        int? districtId = _district?.id;
        int? schoolLevelId = schoolLevelPicker.GetValue<int?>();
        // Schools depend on both district and school level; if either is missing or 0 the list is
        // emptied instead of keeping stale entries.
        if (!districtId.HasValue || districtId == 0 || !schoolLevelId.HasValue || schoolLevelId == 0)
        {
            schoolPicker.SetOptions(new List<UISelect.Option>());
            return;
        }
        schoolPicker.SetOptions(
            SchoolRepository.Instance.FindAll(x => x.district_id == districtId && x.school_level_id == schoolLevelId).Select(
                x => new UISelect.Option { Value = x.id, Label = x.name }
            ).ToList()
        );
    }

    public void OnCloseClick()
    {
        gameObject.SetActive(false);
    }

    public void OnProvinceChange(UISelect.Option option)
    {
        // Districts belong to a province, so the old ward choice is dropped; ClearDistricts also
        // reloads schools, which empties them because the district is now null.
        ClearDistricts();
    }

    public void OnDistrictChange(UISelect.Option option)
    {
        LoadSchools();
    }

    public void OnSchoolLevelChanged(UISelect.Option option)
    {
        // The school level filters both grades and schools, so both lists are rebuilt.
        LoadGrades();
        LoadSchools();
    }

    /// <summary>
    /// Only the message is used; it is shown as a toast.
    /// </summary>
    private void InvalidInputField(TMP_InputField inputField, string message)
    {
        Singleton<ToastManager>.Instance.Show(message);
    }

    public void OnTeacherNameEndEdit(string text)
    {
        // The end-edit handlers read the field's own text rather than the passed text argument,
        // and only report problems; nothing is stored.
        var value = teacherNameInput.text.SmartTrim();
        if (value.Length < 6)
        {
            InvalidInputField(teacherNameInput, "Tên phải có ít nhất 6 chữ cái.");
        } 
    }

    public void OnEmailEndEdit(string text)
    {
        var email = emailInput.text.SmartTrim();
        // An empty email is not reported here; OnRegisterClick reports it as missing.
        if (StringUtil.IsNullOrEmpty(email))
        {
            return;
        }
        if (!email.IsEmail())
        {
            InvalidInputField(emailInput, "Định dạng email không hợp lệ.");
        }
    }

    public void OnPasswordEndEdit(string text)
    {
        var value = passwordInput.text.SmartTrim();
        if (value.Length < 6)
        {
            InvalidInputField(passwordInput, "Mật khẩu phải có ít nhất 6 chữ cái.");
        }
    }

    public void OnRePasswordEndEdit(string text)
    {
        var rePwd = rePasswordInput.text.SmartTrim();
        if (rePwd.Length < 6)
        {
            InvalidInputField(rePasswordInput, "Nhập lại mật khẩu phải có ít nhất 6 chữ cái.");
            return;
        }

        // Compares against the trimmed password, the same way OnRegisterClick reads both fields.
        if (rePwd != passwordInput.text.SmartTrim())
        {
            InvalidInputField(rePasswordInput, "Nhập lại mật khẩu không chính xác.");
        }
    }

    public void OnTelEndEdit(string text)
    {
        var tel = telInput.text.SmartTrim();
        // Checks go from length to leading zero to mobile format, and each failure returns, so
        // only the first problem is shown; "912345678" has 9 digits and stops here.
        if (tel.Length < 10 || tel.Length > 11)
        {
            InvalidInputField(telInput, "Số điện thoại có 10 hoặc 11 chữ số.");
            return;
        }

        if (!tel.StartsWith("0"))
        {
            InvalidInputField(telInput, "Số điện thoại bắt đầu bằng số 0.");
            return;
        }

        if (!tel.IsMobile())
        {
            InvalidInputField(telInput, "Định dạng số điện thoại không hợp lệ.");
        }
    }

    public void OnStudentNumEndEdit(string text)
    {
        var studentNumStr = studentNumInput.text.SmartTrim();
        if (StringUtil.IsNullOrEmpty(studentNumStr))
        {
            InvalidInputField(studentNumInput, "Số lượng học sinh không được để trống.");
            return;
        }
        if (!int.TryParse(studentNumStr, out var studentNum))
        {
            InvalidInputField(studentNumInput, "Số lượng học sinh phải là số nguyên.");
            return;
        }
        // "abc" already failed the parse above, while "0" or "150" parse but fall outside 1 to
        // 100.
        if (studentNum < 1 || studentNum > 100)
        {
            InvalidInputField(studentNumInput, "Nhập lại số lượng học sinh (từ 1 đến 100).");
        }
    }

    public void OnRegisterClick()
    {
        // The district is checked first, and focus moves to the ward input so the user can pick
        // one.
        if (_district == null)
        {
            Singleton<ToastManager>.Instance.Show("Chưa nhập Xã, Phường!");
            wardAutocomplete.SelectInput();
            return;
        }
        // The remaining fields are checked in form order, and the first empty or mismatched one
        // stops registration with a toast.
        var teacherName = teacherNameInput.text.SmartTrim();
        if (StringUtil.IsNullOrEmpty(teacherName))
        {
            InvalidInputField(teacherNameInput, "Chưa nhập tên!");
            return;
        }

        var email = emailInput.text.SmartTrim();
        if (StringUtil.IsNullOrEmpty(email))
        {
            InvalidInputField(emailInput, "Chưa nhập email!");
            return;
        }

        var tel = telInput.text.SmartTrim();
        if (StringUtil.IsNullOrEmpty(tel))
        {
            InvalidInputField(telInput, "Chưa nhập số điện thoại!");
            return;
        }
        var pwd = passwordInput.text.SmartTrim();
        if (StringUtil.IsNullOrEmpty(pwd))
        {
            InvalidInputField(passwordInput, "Chưa nhập mật khẩu!");
            return;
        }
        var rePwd = rePasswordInput.text.SmartTrim();
        if (StringUtil.IsNullOrEmpty(rePwd))
        {
            InvalidInputField(rePasswordInput, "Chưa nhập xác nhận mật khẩu!");
            return;
        }
        if (!pwd.Equals(rePwd))
        {
            InvalidInputField(rePasswordInput, "Nhập lại mật khẩu không chính xác!");
            return;
        }
        var studentNumStr = studentNumInput.text.SmartTrim();
        if (StringUtil.IsNullOrEmpty(studentNumStr))
        {
            InvalidInputField(studentNumInput, "Chưa nhập số lượng học sinh!");
            return;
        }
        if (!int.TryParse(studentNumStr, out var studentNum))
        {
            InvalidInputField(studentNumInput, "Số lượng học sinh phải là số nguyên!");
            return;
        }
        var className = classNameInput.text.SmartTrim();
        if (string.IsNullOrEmpty(className))
        {
            InvalidInputField(classNameInput, "Chưa nhập tên lớp!");
            return;
        }
        SignUpData signUpData = new SignUpData
        {
            name = teacherName,
            email = email,
            password = pwd,
            re_password = rePwd,
            quantity_student = studentNum,
            tel = tel,
            class_name = className,
        };
        // Uses the first role FindForSignUp returns; when there is none, role_id falls back to 2
        // and the event's Role is null.
        Role role = RoleRepository.Instance.FindForSignUp().FirstOrDefault();
        signUpData.role_id = role?.id ?? 2;
        // Each picker value is looked up again in its repository; a missing selection or unknown
        // id leaves the entity null and its id falls back to 1, and area_id is taken from the
        // province.
        int? provinceId = provincePicker.GetValue<int?>();
        Province province = provinceId == null ? null : ProvinceRepository.Instance.FindOneById(provinceId.Value);
        signUpData.area_id = province?.area_id ?? 1;
        signUpData.province_id = province?.id ?? 1;
        // _district is non-null here because of the first check, so this fallback is not reached.
        signUpData.district_id = _district?.id ?? 1;
        int? schoolId = schoolPicker.GetValue<int?>();
        School school = schoolId == null ? null : SchoolRepository.Instance.FindOneById(schoolId.Value);
        signUpData.school_id = school?.id ?? 1;
        int? gradeId = gradePicker.GetValue<int?>();
        Grade grade = gradeId == null ? null : GradeRepository.Instance.FindOneById(gradeId.Value);
        signUpData.grade_id = grade?.id ?? 1;
        var eventValue = new PreSignUpEvent
        {
            SignUpData = signUpData,
            Role = role,
            Province = province,
            Grade = grade,
            District = _district,
            School = school,
        };
        OnPreSignUp?.Invoke(eventValue);
    }

    #region Ward auto complete. It can be changed to UISelect just by changing the design

    public void OnWardTextChanged(UIAutocomplete autocomplete, string text)
    {
        // Set by ClearDistricts just before it resets the text, so this skips exactly that one
        // change event.
        if (_unloadDistricts)
        {
            _unloadDistricts = false;
            return;
        }
        // user types - not selected anything
        // unselect
        _district = null;
        // Rebuilds the options from what was typed; LoadDistricts may select a district again if
        // the text matches one exactly.
        LoadDistricts(text);
    }

    public void OnWardInputSelected()
    {
        // An empty text lists every district of the province, so focusing the input shows the full
        // list.
        LoadDistricts();
    }

    public void OnWardSelected(string text)
    {
        var selectedText = wardAutocomplete.SelectedText;
        if (selectedText.IsNullOrEmpty())
        {
            ClearDistricts();
            return;
        }
        int? provinceId = provincePicker.GetValue<int?>();
        if (!provinceId.HasValue)
        {
            ClearDistricts();
            return;
        }
        // The options are district display names, so the selected text is matched by exact name
        // within the chosen province.
        District district = DistrictRepository.Instance.FindOne(x => x.province_id == provinceId && x.name == selectedText);
        if (district == null)
        {
            // exception case, district not found!
            ClearDistricts();
            return;
        }
        // A found district replaces the current one and the school list is rebuilt for it.
        _district = district;
        LoadSchools();
    }

    private void ClearDistricts()
    {
        _district = null;
        // Set before clearing the text, because assigning SelectedText raises OnWardTextChanged,
        // which must see the flag and skip once; an empty text raises nothing, so nothing is skipped.
        _unloadDistricts = !wardAutocomplete.SelectedText.IsNullOrEmpty();
        wardAutocomplete.SelectedText = "";
        LoadSchools();
    }

    private void LoadDistricts(string text = "")
    {
        // text가 "" 인 경우는 사용자가 focus / click내서 리스트를 표시해준 다음
        // OnTextSelected 이벤트를 들을 수 있게 한다.
        int? provinceId = provincePicker.GetValue<int?>();
        if (!provinceId.HasValue || provinceId == 0)
        {
            // Without a province no district list is built; schools are still refreshed for the
            // current district.
            LoadSchools();
            return;
        }
        List<District> districts;
        string sName = string.Empty;
        if (string.IsNullOrEmpty(text)) {
            districts = DistrictRepository.Instance
                .FindAll(x => x.province_id == provinceId).ToList();
        } else {
            // 사용자에 의해 text가 바뀌는 경우에는, 찾을 수 있는 걸 찾아본다.
            sName = text.ReplaceVnText();
            districts = DistrictRepository.Instance
                .FindAll(x => x.province_id == provinceId && x.s_name.Contains(sName)).ToList();
        }
        // Options show display names, which OnWardSelected later maps back to a district.
        wardAutocomplete.SetOptions(districts.Select(x => x.name).ToList());
        // An exact s_name match selects that district without the user picking from the list; with
        // empty text sName stays empty, so nothing is selected and _district is left as it was.
        District district = sName.IsNullOrEmpty() ? null : districts.FirstOrDefault(x => x.s_name == sName);
        if (district == null)
        {
            return;
        }
        _district = district;
        LoadSchools();
    }

    #endregion
}
