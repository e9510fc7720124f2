// The scenes and prefabs, which Unity keeps outside the scripts and which are not in this
// repository: each builder creates that scene's own components, as the scene would hold them.
// Serialized fields are filled by one generic routine (Fill); only the cross-references, prefabs,
// Addressables keys and persistent listeners that the jobs need are set by hand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandIn;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    /// <summary>
    /// Scenes are registered as builders that run when the scene is loaded, while prefabs are built
    /// here at once and stored under their Addressables keys.
    /// </summary>
    public static void RegisterAll()
    {
        Engine.RegisterScene("SplashScene", BuildSplashScene);
        Engine.RegisterScene("SignInScene", BuildSignInScene);
        Engine.RegisterScene("HomeScene", BuildHomeScene);
        Engine.RegisterScene("LessonScene", BuildLessonScene);
        foreach (var level in new[] { "junior", "major", "preschool" })
            Addressables.Register("lesson_dialog_" + level, LessonDialogPrefab());
        Addressables.Register("title_card", TitleCardPrefab());
        Addressables.Register("credit_junior", CreditPrefab());
        RegisterGames();
    }

    static void BuildSplashScene()
    {
        // The persistent managers live on the object that AppManager keeps across scenes.
        var app = new GameObject("AppManager");
        // The dialog prefabs and lesson keys are set before Fill(dialogs) further down; Fill
        // replaces only null fields or fields given a size, so hand-set values survive it.
        var dialogs = app.AddComponent<DialogManager>();
        dialogs.alertRefab = DialogPrefab<UIAlertDialog>("AlertDialog");
        dialogs.confirmRefab = DialogPrefab<UIConfirmDialog>("ConfirmDialog");
        dialogs.loadingRefab = DialogPrefab<UILoadingDialog>("LoadingDialog");
        dialogs.progressRefab = DialogPrefab<UIProgressDialog>("ProgressDialog");
        // These keys match the ones RegisterAll stores the lesson dialog prefabs under.
        dialogs.juniorLessonAssetRef = new AssetReferenceT<GameObject>("lesson_dialog_junior");
        dialogs.majorLessonAssetRef = new AssetReferenceT<GameObject>("lesson_dialog_major");
        dialogs.preschoolLessonAssetRef = new AssetReferenceT<GameObject>("lesson_dialog_preschool");
        var toasts = app.AddComponent<ToastManager>();
        toasts.container = Child(app, "toasts").transform;
        // The toast prefab's text child is its only part; Show marks any object under a path
        // containing /toast.
        toasts.toastPrefab = Engine.NewPrefab("toast");
        Child(toasts.toastPrefab, "text").AddComponent<TextMeshProUGUI>();
        Fill(app.AddComponent<AppManager>());
        Fill(dialogs);
        Fill(toasts);
        Fill(app.AddComponent<AudioManager>());
        Fill(app.AddComponent<StudyManager>());
        Fill(app.AddComponent<DisplayManager>());

        // Fill gives the splash its slider and sliderContainer as separate children of its root.
        var splash = Fill(new GameObject("SplashScene").AddComponent<SplashScene>());
        // Moving the slider under its container makes hiding the container on the next line hide
        // the slider too.
        splash.slider.transform.SetParent(splash.sliderContainer.transform);
        splash.sliderContainer.SetActive(false);
    }

    static void BuildSignInScene()
    {
        var root = new GameObject("SignInScene");
        root.AddComponent<Canvas>();
        var scene = root.AddComponent<SignInScene>();
        var signInForm = Child(root, "SignInForm");
        scene.inputEmail = TextInput(signInForm, "inputEmail");
        scene.inputPassword = TextInput(signInForm, "InputPassword");
        scene.inputPassword.contentType = TMP_InputField.ContentType.Password;
        // Fill runs on the checkbox right away, so its own fields are set before the scene is
        // filled.
        scene.chkRememberMe = Fill(Child(signInForm, "chkRememberMe").AddComponent<UICheckBox>());
        scene.signUpPanel = Child(root, "signUpPanel");
        var panel = BuildSignUpPanel(scene.signUpPanel, scene);
        scene.signUpDialog = Child(root, "signUpDialog").AddComponent<RegisterDialog>();
        // The license key gets eight input boxes, each a child made by Fill.
        scene.signUpDialog.licenseKey = Fill(Child(scene.signUpDialog.gameObject, "licenseKey").AddComponent<LicenseKey>(), ("inputFields", 8));
        foreach (var box in scene.signUpDialog.licenseKey.inputFields)
            box.onValueChanged.AddPersistentListener(scene.signUpDialog.licenseKey, nameof(LicenseKey.OnTextChange), box);
        Fill(scene.signUpDialog).onCompeleted.AddPersistentListener(scene, nameof(SignInScene.OnCompeleted));
        // The scene is filled after its forms and dialog are set by hand, so those stay and only
        // the fields still null get new children.
        Fill(scene);
        var tabs = Child(root, "TabNavigation").AddComponent<TabNavigation>();
        // eventSystem is read only after Fill(scene), which creates it when it is still null.
        tabs.eventSystem = scene.eventSystem;
        // The order is the sign-in form, then the register panel.
        tabs.forms = new[] { signInForm, scene.signUpPanel };
        Fill(Child(root, "Footer").AddComponent<UIFooter>());
        // The panel and dialog are hidden only after every child is wired.
        scene.signUpPanel.SetActive(false);
        scene.signUpDialog.gameObject.SetActive(false);
    }

    /// <summary>The register form, its fields in the order the form shows them, wired as the scene wires them.</summary>
    static SignUpPanel BuildSignUpPanel(GameObject form, SignInScene scene)
    {
        var panel = form.AddComponent<SignUpPanel>();
        // Pickers with a handler call it on change; gradePicker and schoolPicker below pass null
        // and get no listener.
        panel.provincePicker = Picker(form, "provincePicker", panel, nameof(SignUpPanel.OnProvinceChange));
        panel.wardAutocomplete = Autocomplete(form, "wardAutocomplete");
        panel.wardAutocomplete.onTextChanged.AddPersistentListener(panel, nameof(SignUpPanel.OnWardTextChanged));
        panel.wardAutocomplete.onInputSelected.AddPersistentListener(panel, nameof(SignUpPanel.OnWardInputSelected));
        panel.wardAutocomplete.onSelected.AddPersistentListener(panel, nameof(SignUpPanel.OnWardSelected));
        panel.schoolLevelPicker = Picker(form, "schoolLevelPicker", panel, nameof(SignUpPanel.OnSchoolLevelChanged));
        panel.gradePicker = Picker(form, "gradePicker", panel, null);
        panel.schoolPicker = Picker(form, "schoolPicker", panel, null);
        panel.teacherNameInput = TextInput(form, "teacherNameInput", panel, nameof(SignUpPanel.OnTeacherNameEndEdit));
        panel.emailInput = TextInput(form, "emailInput", panel, nameof(SignUpPanel.OnEmailEndEdit));
        panel.telInput = TextInput(form, "telInput", panel, nameof(SignUpPanel.OnTelEndEdit));
        panel.passwordInput = TextInput(form, "passwordInput", panel, nameof(SignUpPanel.OnPasswordEndEdit));
        panel.passwordInput.contentType = TMP_InputField.ContentType.Password;
        panel.rePasswordInput = TextInput(form, "rePasswordInput", panel, nameof(SignUpPanel.OnRePasswordEndEdit));
        panel.rePasswordInput.contentType = TMP_InputField.ContentType.Password;
        panel.studentNumInput = TextInput(form, "studentNumInput", panel, nameof(SignUpPanel.OnStudentNumEndEdit));
        panel.classNameInput = TextInput(form, "classNameInput");
        // OnPreSignUp exists only once Fill(panel) has made it, so the scene's submit handler is
        // wired on Fill's return value.
        Fill(panel).OnPreSignUp.AddPersistentListener(scene, nameof(SignInScene.OnRegisterSubmit));
        return panel;
    }

    static TMP_InputField TextInput(GameObject parent, string name, Object target = null, string onEndEdit = null)
    {
        var input = Child(parent, name).AddComponent<TMP_InputField>();
        // No listener is added without a method name, so target may then be null.
        if (onEndEdit != null) input.onEndEdit.AddPersistentListener(target, onEndEdit);
        return input;
    }

    static UISelect Picker(GameObject parent, string name, Object target, string onChange)
    {
        var select = Fill(Child(parent, name).AddComponent<UISelect>());
        // Picker adds the component itself rather than through Make, so UISelect's companion, a
        // TMP_Dropdown, is added here by hand.
        select.gameObject.AddComponent<TMP_Dropdown>();
        if (onChange != null) select.OnChange.AddPersistentListener(target, onChange);
        return select;
    }

    /// <summary>UIAutocomplete's own layout: an Input, and an inactive Template with Viewport/Content/Item.</summary>
    static UIAutocomplete Autocomplete(GameObject parent, string name)
    {
        var go = Child(parent, name);
        Child(go, "Input").AddComponent<TMP_InputField>();
        var template = Child(go, "Template");
        var item = Child(Child(Child(template, "Viewport"), "Content"), "Item");
        item.AddComponent<Toggle>();
        Child(item, "Label").AddComponent<TextMeshProUGUI>();
        // The Template and its Viewport/Content/Item chain are hidden; the component is added and
        // filled last, over this finished layout.
        template.SetActive(false);
        return Fill(go.AddComponent<UIAutocomplete>());
    }

    static void BuildHomeScene()
    {
        var root = new GameObject("HomeScene");
        root.AddComponent<Canvas>();
        root.AddComponent<CanvasScaler>();
        var home = root.AddComponent<HomeScene>();
        // exitButton exists only after Fill(home), so its listener is added on the returned
        // component.
        Fill(home).exitButton.onClick.AddPersistentListener(home, nameof(HomeScene.showConfirm));

        var tabs = Child(root, "Tabs").AddComponent<TabManager>();
        // The tab manager shares the home scene's grade dropdown and search input, which
        // Fill(home) just made, instead of having its own.
        tabs.gradeDropdown = home.gradeDropdown;
        tabs.topicDropdown = Picker(root, "topicDropdown", null, null);
        tabs.searchInput = home.searchInput;
        // Two tabs, lesson and topic, each with a content prefab built by TabContent.
        tabs.tabs = new[] { Tab("lesson", TabContent<LessonPanel>("LessonPanel")), Tab("topic", TabContent<TopicPanel>("TopicPanel")) };
        Fill(tabs);

        var settings = Child(root, "SettingPanel").AddComponent<SettingPanel>();
        settings.ResolutionDropDown = Picker(settings.gameObject, "ResolutionDropDown", settings, nameof(SettingPanel.OnResolutionDropDownChanged));
        settings.ChangeInforPanel = Child(settings.gameObject, "ChangeInforPanel").AddComponent<ChangeInformationPanel>();
        // The information panel starts hidden three ways: alpha 0, inactive, and scale zero.
        settings.ChangeInforPanel.gameObject.AddComponent<CanvasGroup>().alpha = 0;
        settings.ChangeInforPanel.gradePicker = Picker(settings.ChangeInforPanel.gameObject, "gradePicker", null, null);
        Fill(settings.ChangeInforPanel).gameObject.SetActive(false);
        settings.ChangeInforPanel.transform.localScale = Vector3.zero;
        settings.ChangeInformationBtn = Child(settings.gameObject, "ChangeInformationBtn").AddComponent<Button>();
        settings.ChangeInformationBtn.gameObject.AddComponent<Image>();
        // The change button has an Image and a UIAlphaButton beside its Button, and its tap opens
        // the information panel.
        settings.ChangeInformationBtn.gameObject.AddComponent<UIAlphaButton>();
        settings.ChangeInformationBtn.onClick.AddPersistentListener(settings, nameof(SettingPanel.ShowChangeInformationPanel));
        Fill(settings);

        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        // The camera utility is given the scene's root object, the one holding its Canvas.
        camera.AddComponent<FixCameraRatioUtil>().mCanvas = root;
    }

    static TabManager.Tab Tab(string name, GameObject content) =>
        new TabManager.Tab { name = name, contentPrefab = content };

    /// <summary>A tab's content prefab: a lesson list whose rows have the children that the panel looks up.</summary>
    static GameObject TabContent<T>(string name) where T : MonoBehaviour
    {
        var content = Engine.NewPrefab(name);
        var panel = content.AddComponent<T>();
        var row = Engine.NewPrefab("LessonItem");
        Child(row, "Background").AddComponent<Image>();
        var box = Child(Child(Child(row, "TitleBackground"), "Content"), "Box");
        Child(box, "LessonName").AddComponent<TextMeshProUGUI>();
        Child(Child(box, "LessonNumber"), "LessonNumberText").AddComponent<TextMeshProUGUI>();
        var icons = Child(row, "IconsGroup");
        foreach (var icon in new[] { "Lock", "Check", "Pen" }) Child(icons, icon).AddComponent<Image>();
        Child(row, "LessonButton").AddComponent<Button>();
        // lessonItemPrefab is private, so it is set by reflection; T must declare it itself, as
        // GetField does not see private fields of base classes. It is set before Fill, which keeps
        // it.
        typeof(T).GetField("lessonItemPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, row);
        // icons is sized 3; each entry holds an activeImg and inactiveImg sprite that Fill made
        // blank and named after the field.
        Fill(panel, ("icons", 3));
        // The icon sprites by what they show: lock, done, pen; each lit or dim.
        var iconSprites = (IList)typeof(T).GetField("icons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        // Renames the blank sprites so Show tells them apart, e.g. i = 1 with inactiveImg gives
        // "done-off".
        for (var i = 0; i < 3; i++)
            foreach (var lit in new[] { "activeImg", "inactiveImg" })
                ((Sprite)iconSprites[i].GetType().GetField(lit).GetValue(iconSprites[i])).name =
                    new[] { "lock", "done", "pen" }[i] + (lit == "activeImg" ? "-on" : "-off");
        return content;
    }

    static void BuildLessonScene()
    {
        var root = new GameObject("LessonScene");
        root.AddComponent<Canvas>();
        var scene = root.AddComponent<LessonScene>();
        // Panel hides each panel before its component is added, so every panel starts inactive
        // until the scene shows it.
        scene.introPanel = Panel<IntroPanel>(root, "IntroPanel");
        // Twelve intro videos keyed intro_grade1 to intro_grade12, then three keyed by school
        // level.
        scene.introPanel.videoAssetRefs = VideoRefs("intro_grade", 12);
        scene.introPanel.thematicClipAssetRefs = VideoRefs("intro_school_level", 3);
        scene.partTitlePanel = Panel<PartTitlePanel>(root, "PartTitlePanel");
        // Both title settings load the same title_card prefab and override its text.
        scene.partTitlePanel.settings = new[] { "default", "custom_sprite" }
            .Select(id => new PartTitleSetting { id = id, assetRef = new AssetReferenceGameObject("title_card"), overrideText = true }).ToList();
        scene.partTitleVideoPanel = Panel<PartTitleVideoPanel>(root, "PartTitleVideoPanel");
        scene.photoSlidePanel = Panel<PhotoSlidePanel>(root, "PhotoSlidePanel");
        scene.photoSlidePanel.uiPhotoSlide = PhotoSlide(scene.photoSlidePanel.gameObject, "uiPhotoSlide");
        scene.photoSlideVideoPanel = Panel<PhotoSlideVideoPanel>(root, "PhotoSlideVideoPanel");
        // The slide view is stored as a GameObject, so only the photo slide's object is kept.
        scene.photoSlideVideoPanel.slideView = PhotoSlide(scene.photoSlideVideoPanel.gameObject, "slideView").gameObject;
        scene.photoSlideVideoPanel.videoTimeline = Timeline(scene.photoSlideVideoPanel.gameObject, "videoTimeline");
        scene.photoSlideVideoPanel.dotActiveRef = new AssetReferenceT<Sprite>("dot_active");
        scene.photoSlideVideoPanel.dotInactiveRef = new AssetReferenceT<Sprite>("dot_inactive");
        scene.photoSlideVideoPanel.dotVActiveRef = new AssetReferenceT<Sprite>("dot_video_active");
        scene.photoSlideVideoPanel.dotVInactiveRef = new AssetReferenceT<Sprite>("dot_video_inactive");
        scene.videoStoryPanel = Panel<VideoStoryPanel>(root, "VideoStoryPanel");
        scene.videoStoryPanel.seeker = Timeline(scene.videoStoryPanel.gameObject, "seeker");
        scene.quizPanel = Panel<QuizPanel>(root, "QuizPanel");
        // Twelve references game_0 to game_11, the keys RegisterGames stores the game prefabs
        // under.
        scene.quizPanel.gameAssetRefs = Enumerable.Range(0, 12).Select(i => new AssetReferenceT<GameObject>("game_" + i)).ToArray();
        scene.outroPanel = Panel<OutroPanel>(root, "OutroPanel");
        scene.outroPanel.videoRefs = VideoRefs("outro_grade", 12);
        scene.outroPanel.thematicClipRefs = VideoRefs("outro_school_level", 3);
        scene.creditPanel = Panel<CreditPanel>(root, "CreditPanel");
        scene.creditPanel.juniorSchoolAssetRef = new AssetReferenceGameObject("credit_junior");
        scene.teacherGuidePanel = TeacherGuide(root);
        scene.setCountDownModal = Panel<SetCountDownModal>(root, "SetCountDownModal");
        // The modal is filled before the panel below reads its fieldMinute and fieldSecond, which
        // are null until then.
        Fill(scene.setCountDownModal);
        // The panel form of the same countdown input sits in the modal, on the modal's own fields.
        var countDownPanel = Child(scene.setCountDownModal.gameObject, "SetCountDownPanel").AddComponent<SetCountDownPanel>();
        countDownPanel.fieldMinute = scene.setCountDownModal.fieldMinute;
        countDownPanel.fieldSecond = scene.setCountDownModal.fieldSecond;
        // Only the countdown panel's GameObject is stored, so the filling loop below fetches its
        // component back with GetComponent.
        scene.slideCountDownPanel = Panel<SlideCountDownPanel>(root, "SlideCountDownPanel").gameObject;
        scene.touchBlocker = Child(root, "TouchBlocker");
        scene.touchBlocker.SetActive(false);
        // Every panel and then the scene are filled last, after all hand wiring, so Fill makes
        // only what is still null.
        foreach (var panel in new MonoBehaviour[] { scene.introPanel, scene.partTitlePanel, scene.partTitleVideoPanel, scene.photoSlidePanel,
            scene.photoSlideVideoPanel, scene.videoStoryPanel, scene.quizPanel, scene.outroPanel, scene.creditPanel,
            scene.slideCountDownPanel.GetComponent<SlideCountDownPanel>(), scene })
            Fill(panel);
    }

    /// <summary>
    /// The teacher guide: its button, and the panel that slides in with the guide's title and
    /// items. The scene's canvas detects the pointer over them (TeacherGuide on the raycaster).
    /// </summary>
    static TeacherGuidePanel TeacherGuide(GameObject canvas)
    {
        var panel = Child(canvas, "TeacherGuidePanel").AddComponent<TeacherGuidePanel>();
        panel.GuidedButton = Child(panel.gameObject, "GuideButton");
        panel.GuidedButton.AddComponent<Image>();
        panel.GuidedPanel = Child(panel.gameObject, "GuidePanel");
        panel.GuidedPanel.AddComponent<Image>();
        panel.LessonGuided = Child(panel.GuidedPanel, "LessonGuided");
        panel.GuideTitle = Child(panel.LessonGuided, "GuideTitle").AddComponent<TextMeshProUGUI>();
        panel.GuidedScrollRect = Child(panel.LessonGuided, "GuidedScrollRect").AddComponent<ScrollRect>();
        panel.GuidedParent = Child(panel.GuidedScrollRect.gameObject, "GuidedParent").transform;
        // The scroll rect's content is the GuidedParent transform, cast to RectTransform.
        panel.GuidedScrollRect.content = (RectTransform)panel.GuidedParent;
        panel.GuidedItem = Engine.NewPrefab("GuideItem");
        Fill(panel.GuidedItem.AddComponent<TeacherGuideItem>());
        // The raycaster, the event system and the TeacherGuide detector all sit on the canvas
        // root, beside the scene's Canvas.
        canvas.AddComponent<GraphicRaycaster>();
        canvas.AddComponent<UnityEngine.EventSystems.EventSystem>();
        var detector = canvas.AddComponent<TeacherGuide>();
        detector.viewGuide = panel.GuidedPanel;
        detector.teacherGuidePanel = panel;
        // The panel and the detector refer to each other: the detector holds the panel and its
        // GuidePanel, and the panel holds the canvas.
        panel.GuidedDetector = canvas;
        return Fill(panel);
    }

    /// <summary>The credits: the school, teacher and class, the lesson count, and a five-star rating with a comment.</summary>
    static GameObject CreditPrefab()
    {
        var prefab = Engine.NewPrefab("Credit");
        var credit = prefab.AddComponent<CreditComponent>();
        prefab.AddComponent<CreditAnimation>();
        // Five stars are made by Fill; each gets its index 0 to 4 and the same click handler.
        Fill(credit, ("stars", 5));
        for (var i = 0; i < 5; i++)
        {
            credit.stars[i].index = i;
            credit.stars[i].onClick.AddPersistentListener(credit, nameof(CreditComponent.OnStarClick));
        }
        // sendButton is a child that Fill made, so it is wired only after Fill(credit).
        credit.sendButton.onClick.AddPersistentListener(credit, nameof(CreditComponent.OnSendClick));
        credit.bgImageAssetRef = new AssetReferenceSprite("credit_background");
        Fill(prefab.GetComponent<CreditAnimation>());
        return prefab;
    }

    /// <summary>The game prefabs, under QuizPanel's keys: game_0 to game_11 by QuizPanel's slots.</summary>
    static void RegisterGames()
    {
        // The array order is the slot order: index i is stored as game_i, e.g.
        // FindColumnAnswerPrefab at index 5 becomes game_5. Each builder runs once, so each key
        // holds a single prefab.
        var prefabs = new Func<GameObject>[] { TouchAndVotePrefab, TouchTheCarPrefab, TouchTheChildPrefab, TouchTheShapePrefab,
            FortuneWheelPrefab, FindColumnAnswerPrefab, FindPicturePrefab, TNDSPrefab, TNKSPrefab, QuizKSPrefab, QuizMNPrefab, QuizMusicPrefab };
        for (var i = 0; i < prefabs.Length; i++) Addressables.Register("game_" + i, prefabs[i]());
    }

    /// <summary>A panel of the lesson scene, hidden until the scene shows it.</summary>
    static T Panel<T>(GameObject parent, string name) where T : MonoBehaviour
    {
        var panel = Child(parent, name);
        // The object is hidden before the component is added, so the component starts on an
        // inactive object.
        panel.SetActive(false);
        return panel.AddComponent<T>();
    }

    /// <summary>
    /// Numbering starts at 1: VideoRefs("outro_grade", 12) gives outro_grade1 to outro_grade12.
    /// </summary>
    static AssetReferenceT<VideoClip>[] VideoRefs(string key, int count) =>
        Enumerable.Range(1, count).Select(i => new AssetReferenceT<VideoClip>(key + i)).ToArray();

    /// <summary>A pager of stacked photos, with page dots; its items are faded in and out.</summary>
    static UIPhotoSlide PhotoSlide(GameObject parent, string name)
    {
        var slide = Child(parent, name).AddComponent<UIPhotoSlide>();
        // Page dots are on, and each photo item carries a CanvasGroup for its fading and an Image
        // for its photo.
        slide.showDot = true;
        slide.itemPrefab = Engine.NewPrefab("PhotoItem");
        slide.itemPrefab.AddComponent<CanvasGroup>();
        slide.itemPrefab.AddComponent<Image>();
        slide.dotActiveRef = new AssetReferenceT<Sprite>("dot_active");
        slide.dotInactiveRef = new AssetReferenceT<Sprite>("dot_inactive");
        return Fill(slide);
    }

    /// <summary>A video's seek bar, which reports its drags.</summary>
    static Slider Timeline(GameObject parent, string name)
    {
        var slider = Child(parent, name).AddComponent<Slider>();
        // The SliderDrag beside the Slider is what reports its drags.
        slider.gameObject.AddComponent<SliderDrag>();
        return slider;
    }

    static GameObject LessonDialogPrefab()
    {
        var prefab = Engine.NewPrefab("LessonDialog");
        var dialog = Fill(prefab.AddComponent<UILessonDialog>());
        // The dialog's button exists only after Fill, so its click is wired on the returned
        // component.
        dialog.button.onClick.AddPersistentListener(dialog, nameof(UILessonDialog.OnClick));
        return prefab;
    }

    static GameObject TitleCardPrefab()
    {
        var prefab = Engine.NewPrefab("TitleCard");
        Fill(prefab.AddComponent<PartTitleComponent>());
        return prefab;
    }

    static GameObject DialogPrefab<T>(string name) where T : MonoBehaviour
    {
        var prefab = Engine.NewPrefab(name);
        Fill(prefab.AddComponent<T>());
        return prefab;
    }

    // ---- the generic routine ----

    static readonly Assembly Project = typeof(AppManager).Assembly;

    /// <summary>The components that a widget's own code expects beside it on its object.</summary>
    static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>
    {
        [typeof(VideoPlayer)] = new[] { typeof(AudioSource) },
        [typeof(UISelect)] = new[] { typeof(TMP_Dropdown) },
        [typeof(Button)] = new[] { typeof(Image) },
    };

    /// <summary>Concrete types for fields declared with an abstract UI type.</summary>
    static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
    {
        [typeof(TMP_Text)] = typeof(TextMeshProUGUI),
        [typeof(Graphic)] = typeof(Image),
        [typeof(MaskableGraphic)] = typeof(Image),
        [typeof(Selectable)] = typeof(Button),
    };

    public static GameObject Child(GameObject parent, string name)
    {
        // The child has nothing but its Transform; its name is what Value's transform.Find and
        // PathOf use.
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// Fills a component's serialized fields as Unity does from a scene: a null field of a component
    /// or GameObject type gets a new child object named after the field, carrying that component,
    /// whose own fields are filled the same way; serializable classes, events and asset references are
    /// never null; strings are ""; lists and arrays get the given sizes (else empty); art is blank.
    /// </summary>
    public static T Fill<T>(T component, params (string field, int size)[] sizes) where T : Component
    {
        // Sizes are looked up by field name; naming the same field twice makes ToDictionary throw.
        // The filled component starts at depth 0 with no prefix.
        FillObject(component, component.gameObject, "", sizes.ToDictionary(s => s.field, s => s.size), 0);
        return component;
    }

    static void FillObject(object target, GameObject owner, string prefix, Dictionary<string, int> sizes, int depth)
    {
        // Fields are read level by level up the base chain, and only while a level belongs to the
        // project assembly, so fields declared by Unity's own base classes are never touched.
        for (var t = target.GetType(); t != null && t.Assembly == Project; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Skipped: fields neither public nor [SerializeField], readonly fields,
                // [NonSerialized] ones and [HideInInspector] ones.
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.IsNotSerialized
                    || f.IsDefined(typeof(HideInInspector))) continue;
                var value = f.GetValue(target);
                // A field named in sizes is rebuilt even when already set; any other field is made
                // only when null.
                if (value == null || sizes.ContainsKey(f.Name))
                {
                    // Plain nested objects pass a dotted prefix, so a GameObject field "root"
                    // inside a serializable field "config" becomes a child named "config.root" of
                    // the same owner.
                    value = Make(f.FieldType, prefix + f.Name, owner, sizes.TryGetValue(f.Name, out var n) ? n : 0, depth);
                    // When Make returns null (an abstract type, too deep, or unsupported), the
                    // field keeps its value.
                    if (value != null) f.SetValue(target, value);
                }
                else if (value is IList items && !(value is string))
                {
                    // Entries set by hand get the rest of their fields filled too.
                    for (var i = 0; i < items.Count; i++)
                        if (items[i] != null && items[i].GetType().Assembly == Project && !(items[i] is Object))
                            FillObject(items[i], owner, prefix + f.Name + i + ".", new Dictionary<string, int>(), depth + 1);
                }
            }
    }

    static object Make(Type type, string name, GameObject owner, int size, int depth)
    {
        if (type == typeof(string)) return "";
        if (type == typeof(GameObject)) return Child(owner, name);
        if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(owner, name).transform;
        if (typeof(Component).IsAssignableFrom(type))
        {
            var concrete = Concrete.TryGetValue(type, out var c) ? c : type;
            // Depth caps nesting: Fill's fields are made at depth 0, each new project component
            // fills its own at depth + 1, and Make returns null from depth 4, so chains of
            // components stop after four levels.
            if (concrete.IsAbstract || depth > 3) return null;
            var go = Child(owner, name);
            var component = go.AddComponent(concrete);
            // Companions match the concrete type or any subclass of a key, and are added only when
            // missing; a Button gets an Image, a VideoPlayer an AudioSource.
            foreach (var companion in Companions.Where(p => p.Key.IsAssignableFrom(concrete)).SelectMany(p => p.Value))
                if (go.GetComponent(companion) == null) go.AddComponent(companion);
            // Only project components are filled in turn; Unity's own components keep their
            // defaults.
            if (concrete.Assembly == Project) FillObject(component, go, "", new Dictionary<string, int>(), depth + 1);
            return component;
        }
        if (typeof(ScriptableObject).IsAssignableFrom(type))
        {
            // An asset is created through its constructor, non-public allowed, named after its
            // field, and filled with a dotted prefix; object fields inside it become children of
            // the owner.
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = name;
            FillObject(asset, owner, name + ".", new Dictionary<string, int>(), depth + 1);
            return asset;
        }
        if (type == typeof(Texture2D)) return new Texture2D(1, 1) { name = name };
        if (typeof(Object).IsAssignableFrom(type))
            return type.IsAbstract ? null : Blank((Object)Activator.CreateInstance(type, true), name);
        if (type.IsArray)
        {
            // Elements are named after the field plus their index, e.g. items0 to items3 for size
            // 4; each gets size 0 for its own lists and stays at the same depth.
            var array = Array.CreateInstance(type.GetElementType(), size);
            for (var i = 0; i < size; i++) array.SetValue(Make(type.GetElementType(), name + i, owner, 0, depth), i);
            return array;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)Activator.CreateInstance(type);
            for (var i = 0; i < size; i++) list.Add(Make(type.GetGenericArguments()[0], name + i, owner, 0, depth));
            return list;
        }
        // Anything else is made only if it is a concrete class marked serializable with a
        // parameterless constructor; structs and other types return null and keep their value.
        if (!type.IsClass || type.IsAbstract || !type.IsSerializable || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null)
            return null;
        var plain = Activator.CreateInstance(type, true);
        // Only project classes have their fields filled; other serializable classes are left as
        // their constructor made them.
        if (type.Assembly == Project) FillObject(plain, owner, name + ".", new Dictionary<string, int>(), depth + 1);
        return plain;
    }

    static Object Blank(Object asset, string name)
    {
        // The asset is named in place and returned as the same object.
        asset.name = name;
        return asset;
    }
}
