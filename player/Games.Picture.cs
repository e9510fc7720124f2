// The text quiz (slot 9) and the picture hidden under slices (slot 6).
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityStandIn;
using WELVARIO.FindPicture;
using WELVARIO.QuizKS;

public static partial class Scenes
{
    /// <summary>Four text answers A-D that slide in, the right and wrong counters, the skip button and the end panel.</summary>
    static GameObject QuizKSPrefab()
    {
        // Fill with size 4 builds the items list as four new children, items0 to items3, each
        // carrying an answer component with its own fields filled, so the loop below sees exactly
        // four answers.
        var prefab = Engine.NewPrefab("QuizKSGame");
        var game = prefab.AddComponent<QuizKSGame>();
        game.boxAnswer = Fill(Child(prefab, "boxAnswer").AddComponent<WELVARIO.QuizKS.BoxAnswer>(), ("items", 4));
        foreach (var item in game.boxAnswer.items)
        {
            // Fill adds only what the item's fields declare, so the CanvasGroup and the bare Move
            // child go beside the item by hand.
            item.gameObject.AddComponent<CanvasGroup>();
            Child(item.gameObject, "Move");
            (item.defaultColor, item.rightColor, item.wrongColor) = (Color.white, Color.green, Color.red);
            // Fill leaves soundRefs non-null, so this appends one clip reference to each answer.
            item.soundRefs.Add(new AssetReferenceT<AudioClip>("quiz_cheer"));
            item.gameObject.AddComponent<Button>().onClick.AddPersistentListener(item, nameof(WELVARIO.QuizKS.AnswerItem.ExecuteFirst));
        }
        game.clickSoundRef = new AssetReferenceT<AudioClip>("quiz_click");
        game.wrongSoundRefs = new[] { new AssetReferenceT<AudioClip>("quiz_wrong") };
        game.backgroundRefs = new[] { new AssetReferenceT<Sprite>("quiz_background") };
        // skipButton is set only once Fill(game) has made it, so the listener is added on Fill's
        // return value; a tap then calls AutoChooseRightAnswer.
        Fill(game).skipButton.onClick.AddPersistentListener(game, nameof(QuizKSGame.AutoChooseRightAnswer));
        Child(game.skipButton.gameObject, "label").AddComponent<TextMeshProUGUI>();
        // endGame is also a child that Fill made, so NextButton can only run after it.
        NextButton(game.endGame, game, nameof(QuizKSGame.NextPart));
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>The picture under four tiles, the question with answers A-D, and the end panel.</summary>
    static GameObject FindPicturePrefab()
    {
        var prefab = Engine.NewPrefab("FindPictureGame");
        var game = prefab.AddComponent<FindPictureGame>();
        game.picture = Child(prefab, "picture").AddComponent<Image>();
        game.boxSlice = Fill(Child(prefab, "boxSlice").AddComponent<BoxSlice>(), ("items", 4));
        foreach (var slice in game.boxSlice.items)
        {
            // Fill made each slice's button with an Image beside it (Button's companion), so
            // GetComponent finds one; the sprite is what lets Show list the cover, since Show
            // prints only images that have a sprite.
            slice.button.GetComponent<Image>().sprite = Sprite.Create(new Texture2D(1, 1) { name = "slice-cover" }, new Rect(0, 0, 1, 1), Vector2.zero);
            slice.button.onClick.AddPersistentListener(slice, nameof(SliceItem.OnClick));
        }
        game.boxAnswer = Fill(Child(prefab, "boxAnswer").AddComponent<WELVARIO.FindPicture.BoxAnswer>(), ("items", 4));
        foreach (var item in game.boxAnswer.items)
        {
            item.container.AddComponent<CanvasGroup>();
            item.soundRef = new AssetReferenceT<AudioClip>("picture_right");
            item.gameObject.AddComponent<Button>().onClick.AddPersistentListener(item, nameof(WELVARIO.FindPicture.AnswerItem.ExecuteFirst));
        }
        NextButton(Fill(game).endGame, game, nameof(FindPictureGame.NextPart));
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>
    /// Adds a nextButton child under endGame with a fixed label, and its tap calls the named method
    /// on game.
    /// </summary>
    static void NextButton(GameObject endGame, Object game, string method)
    {
        var button = Child(endGame, "nextButton").AddComponent<Button>();
        Child(button.gameObject, "label").AddComponent<TextMeshProUGUI>().text = "Tiếp Theo";
        button.onClick.AddPersistentListener(game, method);
    }
}
