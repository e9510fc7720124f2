// The quiz games' prefabs: TNDS (game "4"), and QuizMN's picture quiz (game "7") with the music
// quiz built on it (game "8").
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using WELVARIO.QuizMN;
using WELVARIO.QuizMusic;
using WELVARIO.TNDS;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    /// <summary>A question, four answers A-D that are tapped, the right and wrong counters, the skip button and the end panel.</summary>
    static GameObject TNDSPrefab()
    {
        var prefab = Engine.NewPrefab("TNDS");
        var game = prefab.AddComponent<TNDSGame>();
        game.boxAnswer = Fill(Child(prefab, "boxAnswer").AddComponent<WELVARIO.DiemDo.BoxAnswer>(), ("items", 4));
        foreach (var item in game.boxAnswer.items)
        {
            (item.defaultColor, item.rightColor, item.wrongColor) = (Color.white, Color.green, Color.red);
            QuizTap(item.gameObject, item, nameof(WELVARIO.TNDS.AnswerItem.ExecuteFirst));
        }
        game.skipButton = QuizSkip(prefab, game, nameof(TNDSGame.AutoChooseRightAnswer));
        NextButton(Fill(game).endGame, game, nameof(TNDSGame.NextPart));
        prefab.SetActive(false);
        return prefab;
    }

    static GameObject QuizMNPrefab() => PictureQuizPrefab<QuizMNGame>("QuizMN");

    static GameObject QuizMusicPrefab() => PictureQuizPrefab<QuizMusic>("QuizMusic");

    /// <summary>
    /// The spoken question with its replay button, four pictures that slide in (each moves its
    /// "Move" child and fades its CanvasGroup) and show the game's sprites, the counters, and the
    /// skip button.
    /// </summary>
    static GameObject PictureQuizPrefab<T>(string name) where T : QuizMNGame
    {
        var prefab = Engine.NewPrefab(name);
        var game = prefab.AddComponent<T>();
        game.boxAnswer = Fill(Child(prefab, "boxAnswer").AddComponent<BoxAnswer>(), ("items", 4));
        game.skipButton = QuizSkip(prefab, game, nameof(QuizMNGame.AutoChooseRightAnswer));
        Fill(game).audioButton.onClick.AddPersistentListener(game, nameof(QuizMNGame.PlayAudioCurentQuestion));
        foreach (var item in game.boxAnswer.items)
        {
            item.spriteCollection = game.spriteCollection;
            (item.defaultColor, item.rightColor, item.wrongColor) = (Color.white, Color.green, Color.red);
            item.gameObject.AddComponent<CanvasGroup>();
            Child(item.gameObject, "Move");
            QuizTap(item.gameObject, item, nameof(WELVARIO.QuizMN.AnswerItem.ExecuteFirst));
        }
        prefab.SetActive(false);
        return prefab;
    }

    static void QuizTap(GameObject go, Object target, string method)
    {
        go.AddComponent<Image>();
        go.AddComponent<Button>().onClick.AddPersistentListener(target, method);
    }

    /// <summary>The skip button, whose label the games change (to "Tiếp Theo" on the end panel).</summary>
    static Button QuizSkip(GameObject prefab, Object game, string method)
    {
        var button = Child(prefab, "skipButton");
        QuizTap(button, game, method);
        Child(button, "label").AddComponent<TextMeshProUGUI>().text = "Bỏ Qua";
        return button.GetComponent<Button>();
    }
}
