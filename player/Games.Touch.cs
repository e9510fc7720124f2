// The four touch games' prefabs (QuizPanel slots 0-3): each game's component on an inactive root,
// with the rows, cars, kids and shapes that its code indexes; its sounds and sprites load as blanks.
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityStandIn;
using WELVARIO.TouchTheCar;
using WELVARIO.TouchTheChild;
using WELVARIO.TouchTheShape;
using WELVARIO.TouchToVote;

public static partial class Scenes
{
    /// <summary>The class vote: the question, answer rows made from the row prefab (each a button that picks it),
    /// the coloured borders, the 3-2-1 countdown.</summary>
    static GameObject TouchAndVotePrefab()
    {
        var prefab = Engine.NewPrefab("TouchAndVote");
        var game = prefab.AddComponent<TouchAndVote>();
        game.AnswerItem = Engine.NewPrefab("AnswerItem");
        var row = Fill(game.AnswerItem.AddComponent<TouchAndVoteAnswer>(), ("audioClips", 1));
        QuizTap(game.AnswerItem, row, nameof(TouchAndVoteAnswer.ChangeSelection));
        BlankAssets<Sprite>(game, 2);
        Fill(game, ("audioClips", 2));
        foreach (var border in new[] { game.imageQuestion, game.imageAnswers, game.imageButtonBorder, game.imageButton })
            border.AddComponent<Image>();
        game.textCountdown.gameObject.SetActive(false);
        game.smileImage.SetActive(false);
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>Four cars, each with its colour image and answer box; four car colours.</summary>
    static GameObject TouchTheCarPrefab()
    {
        var prefab = Engine.NewPrefab("TouchTheCar");
        var game = prefab.AddComponent<TouchTheCarGame>();
        BlankAssets<AudioClip>(game, 2);
        BlankAssets<Sprite>(game, 4);
        Fill(game, ("Cars", 4), ("CarColorImages", 4), ("Answers", 4), ("TextAnswers", 4));
        for (var i = 0; i < 4; i++)
        {
            game.Cars[i].AddComponent<Animator>();
            game.Answers[i].AddComponent<Image>();
        }
        game.Road.SetActive(false);
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>Four kids A-D with their answers, the teacher's face and the result letter.</summary>
    static GameObject TouchTheChildPrefab()
    {
        var prefab = Engine.NewPrefab("TouchTheChild");
        var game = prefab.AddComponent<TouchTheChildGame>();
        BlankAssets<AudioClip>(game, 2);
        Fill(game, ("kids", 4), ("kidColorImages", 4), ("kidNameTexts", 4), ("answers", 4), ("textAnswers", 4));
        for (var i = 0; i < 4; i++)
        {
            game.kids[i].AddComponent<Animator>();
            game.kidNameTexts[i].text = "ABCD"[i].ToString();
        }
        game.teacherFace.AddComponent<Animator>();
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>Four cards A-D with a flipping shape each (its face and icon); the normal and happy faces.</summary>
    static GameObject TouchTheShapePrefab()
    {
        var prefab = Engine.NewPrefab("TouchTheShape");
        var game = prefab.AddComponent<TouchTheShapeGame>();
        BlankAssets<AudioClip>(game, 2);
        BlankAssets<Sprite>(game, 2);
        Fill(game, ("shapes", 4), ("shapeFaces", 4), ("shapeIcons", 4), ("answers", 4), ("answerBG", 4), ("answerShapes", 4), ("textAnswers", 4));
        foreach (var shape in game.shapes) shape.AddComponent<Animator>();
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>Gives every asset reference of that type on the game a key, and each list of them that many:
    /// what loads under a key nobody registered is a blank placeholder.</summary>
    static void BlankAssets<T>(MonoBehaviour game, int count) where T : Object
    {
        foreach (var f in game.GetType().GetFields())
        {
            string key = game.GetType().Name + "." + f.Name;
            if (f.FieldType == typeof(AssetReferenceT<T>)) f.SetValue(game, new AssetReferenceT<T>(key));
            else if (f.FieldType == typeof(AssetReferenceT<T>[]))
                f.SetValue(game, Enumerable.Range(0, count).Select(i => new AssetReferenceT<T>(key + i)).ToArray());
        }
    }
}
