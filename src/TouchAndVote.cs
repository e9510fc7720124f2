#if QUIZ4HOSPITAL
using DG.Tweening;
using WELVARIO.TouchToVote;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class TouchAndVote : MonoBehaviour
{
    [Header("Background")]
    public Image image;
    public AssetReferenceT<Sprite>[] backgroundRefs;
    List<Sprite> _background = new();
    readonly List<AsyncOperationHandle<Sprite>> _handleSprites = new();

    [Header("UI Border")]
    public GameObject imageQuestion;
    public GameObject imageAnswers;
    public GameObject imageButtonBorder;
    public GameObject imageButton;

    [Header("Text")]
    public Text textQuestion;
    public Text textButtonNext;

    [Header("Answer")]
    public GameObject AnswerItem;

    [Header("Sound Effect")]
    public AudioClip[] audioClips;

    [Header("Count down")]
    public TMP_Text textCountdown;
    public GameObject smileImage;

    protected QuestionContainerJson _loadedData;
    List<GameObject> answerItems = new();
    List<GameObject> answerItemPool = new();

    private int indexQuestion = 0;
    private bool isAnswered = false;
    private bool canControl = false;

    private void OnEnable()
    {
        if (image && !image.IsDestroyed())
        {
            image.sprite = _background.GetRandom();
        }

        RandomTheme();
    }

    private void OnDisable()
    {
        answerItems.Clear();
        _loadedData = null;
    }

    private void OnDestroy()
    {
        foreach (var item in _handleSprites)
        {
            Addressables.Release(item);
        }
    }


    public async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, System.Action<AsyncOperationHandle<T>, T> onComplete) where T : Object
    {
        if (assetRef == null || !assetRef.RuntimeKeyIsValid())
            return;

        var handler = assetRef.LoadAssetAsync<T>();
        await handler.Task;
        onComplete?.Invoke(handler, handler.Status == AsyncOperationStatus.Succeeded ? handler.Result : null);
    }

    public async Task LoadAssetsAsync()
    {
        foreach (var item in backgroundRefs)
        {
            await LoadAssetAsync(item, (handle, sprite) =>
            {
                _handleSprites.Add(handle);

                if (sprite != null)
                {
                    _background.Add(sprite);
                }
            });
        }
    }

    private void LoadQuestionData()
    {
        Debug.Log("Bắt đầu tải dữ liệu câu hỏi 123.");
        var dir = new DirectoryInfo(LessonScene.Instance.GetCurrentPath());
        if (!dir.Exists)
        {
            Debug.Log("Thư mục câu hỏi không tồn tại.");
            return;
        }

        var jsonFile = dir.GetFiles("*.json").FirstOrDefault();
        if (jsonFile == null)
        {
            Debug.Log("Không tìm thấy file cấu hình câu hỏi.");
            return;
        }

        string jsonText = File.ReadAllText(jsonFile.FullName);

        _loadedData = JsonUtility.FromJson<QuestionContainerJson>(jsonText);
    }

    Color colorButton;
    Color colorBorder;

    List<Color> colorsBtn = new()
    {
        new Color32(237, 120, 118, 255),
        new Color32(252, 92, 164, 255),
        new Color32(8, 152, 246, 255),
        new Color32(71, 181, 74, 255),
        new Color32(242, 108, 79, 255)
    };

    List<Color> colorsBod = new()
    {
        new Color32(245, 144, 109, 255),
        new Color32(245, 131, 125, 255),
        new Color32(36, 131, 191, 255),
        new Color32(142, 227, 154, 255),
        new Color32(215, 147, 132, 255)
    };

    private void RandomTheme()
    {
        colorButton = colorsBtn.GetRandom();
        colorBorder = colorsBod.GetRandom();

        imageAnswers.GetComponent<Image>().color = colorBorder;
        imageQuestion.GetComponent<Image>().color = colorBorder;
        imageButtonBorder.GetComponent<Image>().color = colorBorder;

        imageButton.GetComponent<Image>().color = colorButton;
    }

    public void StartView()
    {
        canControl = true;
        indexQuestion = 0;
        if (_loadedData == null)
        {
            LoadQuestionData();
        }

        if (_loadedData == null || _loadedData.data.Count == 0)
        {
            LessonScene.Instance.NextPart();
            return;
        }

        LoadQuestion();
    }

    private void LoadQuestion()
    {
        if (_loadedData == null || _loadedData.data == null || _loadedData.data.Count == 0)
        {
            LessonScene.Instance.NextPart();
            return;
        }

        LessonScene.Instance.DisableTouched(1.0f);

        foreach (var item in answerItemPool)
        {
            item.GetComponent<TouchAndVoteAnswer>().Clear();
        }

        answerItems.Clear();

        isAnswered = false;
        textButtonNext.text = "ĐÁP ÁN";
        // Implementation for loading a question based on indexQuestion
        var question = _loadedData.data[indexQuestion];
        textQuestion.text = question.question;

        // Set up answer options in the UI based on question.wrong and question.answer
        List<string> answers = new();
        if (question.wrong != null)
        {
            answers.AddRange(question.wrong);
        }

        if (!string.IsNullOrEmpty(question.answer))
        {
            answers.Add(question.answer);
        }

        answers.ShuffleInPlace();

        int answerIndex = answers.IndexOf(question.answer);

        var layout = imageAnswers.GetComponent<LayoutGroup>();

        if (layout != null)
        {
            layout.enabled = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(imageAnswers.GetComponent<RectTransform>());
        }

        for (int i = 0; i < answers.Count; i++)
        {
            var item = GetAnswerItem();
            item.GetComponent<TouchAndVoteAnswer>().Create(answers[i], colorButton);
            item.GetComponent<TouchAndVoteAnswer>().SetIndex(i);
            item.transform.SetParent(imageAnswers.transform, false);

            item.GetComponent<TouchAndVoteAnswer>().Show(i * 0.2f);

            answerItems.Add(item);
        }

        if (answerIndex >= 0)
        {
            answerItems[answerIndex].GetComponent<TouchAndVoteAnswer>().SetCorrect();
        }

        if (layout != null)
        {
            layout.enabled = true;
        }
    }


    private GameObject GetAnswerItem()
    {
        foreach (var item in answerItemPool)
        {
            if (!item.GetComponent<TouchAndVoteAnswer>().IsUsed)
            {
                item.SetActive(true);
                return item;
            }
        }

        // No unused item found, instantiate a new one and add it to the pool
        GameObject newItem = Instantiate(AnswerItem);
        newItem.SetActive(true);
        answerItemPool.Add(newItem);
        return newItem;
    }


    public void AnswerClicked()
    {
        if (isAnswered)
        {
            NextQuestion();
            return;
        }

        OnAnswered();


    }

    private void OnAnswered()
    {
        LessonScene.Instance.EnableTouched(false);
        isAnswered = true;

        var sequenceBefore = DOTween.Sequence();
        sequenceBefore.AppendCallback(() =>
        {
            textCountdown.gameObject.SetActive(true);
            textCountdown.text = "3";
            AudioManager.Instance.PlayEffectSound(audioClips[0]);
        }).AppendInterval(1f).AppendCallback(() =>
        {
            textCountdown.text = "2";
            AudioManager.Instance.PlayEffectSound(audioClips[0]);
        }).AppendInterval(1f).AppendCallback(() =>
        {
            textCountdown.text = "1";
            AudioManager.Instance.PlayEffectSound(audioClips[0]);

        }).AppendInterval(1f).AppendCallback(() =>
        {
            textCountdown.text = "";
            textCountdown.gameObject.SetActive(false);
            AudioManager.Instance.PlayEffectSound(audioClips[1]);
        }).
        AppendInterval(0.5f).AppendCallback(() =>
        {
            foreach (var item in answerItems)
            {
                item.GetComponent<TouchAndVoteAnswer>().CheckAction();
            }
        }).Play();

        float yDistance = 120;
        float yOriginalPositon = 0;

        float yScaleMax = 1.15f;
        float yScaleMin = 0.8f;

        float duration = 0.5f;

        var sequence = DOTween.Sequence();

        sequence.AppendInterval(3.0f);

        sequence.AppendCallback(() =>
        {
            smileImage.SetActive(true);
        });

        for (int i = 0; i < 3; i++)
        {
            sequence.Append(smileImage.transform.DOLocalMoveY(yDistance, duration));
            sequence.Join(smileImage.transform.DOScaleY(yScaleMax, duration));

            sequence.Append(smileImage.transform.DOLocalMoveY(yOriginalPositon, duration));
            sequence.Join(smileImage.transform.DOScaleY(yScaleMin, duration));
        }

        sequence.AppendCallback(() =>
        {
            smileImage.SetActive(false);
            LessonScene.Instance.EnableTouched(true);
            textButtonNext.text = "TIẾP THEO";
        });


        sequence.Play();
    }

    private void NextQuestion()
    {
        LessonScene.Instance.EnableTouched(false);
        float time = 0;

        foreach (var item in answerItems)
        {
            item.GetComponent<TouchAndVoteAnswer>().Hide(time);
            time += 0.2f;
        }

        var sequence = DOTween.Sequence();

        sequence.AppendInterval(1f);
        sequence.Append(textQuestion.DOText("", 0.5f));
        sequence.AppendCallback(() =>
        {
            indexQuestion++;

            if (indexQuestion < _loadedData.data.Count)
            {
                LoadQuestion();
            }
            else
            {
                LessonScene.Instance.EnableTouched(true);
                LessonScene.Instance.NextPart();
            }
        });

    }

    private void Update()
    {
        if (canControl)
        {
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.PageDown))
            {
                AudioManager.Instance.PlayTapSound();

                LessonScene.Instance.NextPart();
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.PageUp))
            {
                AudioManager.Instance.PlayTapSound();

                LessonScene.Instance.PrevPart();
            }
        }
    }
    public void PlayEffect()
    {
        AudioManager.Instance.PlayTapSound();
    }
}
#endif
