// The prefabs of the crossword with its keyword column (slot 5) and of the golden key poll (slot 8).
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityStandIn;
using WELVARIO.FindColumnAnswer;
using WELVARIO.TNKS;

public static partial class Scenes
{
    /// <summary>
    /// The crossword: the main question's popup, up to 8 rows of letter cells (each a grid one
    /// row high), the answer panel A to D, and its sounds.
    /// </summary>
    static GameObject FindColumnAnswerPrefab()
    {
        var prefab = Engine.NewPrefab("FindColumnAnswer");
        prefab.SetActive(false);
        var game = prefab.AddComponent<FindColumnAnswerGame>();
        game.popupMainQuestion = Fill(Child(prefab, "popupMainQuestion").AddComponent<UIElement>());
        game.mainQuestionLabel = Child(game.popupMainQuestion.gameObject, "mainQuestionLabel").AddComponent<Text>();
        game.popupMainQuestion.gameObject.SetActive(false);
        // A letter cell, its background framed by row state, the keyword column's apart.
        var cell = Engine.NewPrefab("CharItem").AddComponent<CharItem>();
        cell.gameObject.AddComponent<CanvasGroup>();
        cell.imageCellBackground = Fill(Child(cell.gameObject, "imageCellBackground").AddComponent<UIFrameCacheSprite>(), ("frames", 8));
        cell.imageCellBackground.gameObject.AddComponent<Image>();
        for (var i = 0; i < 8; i++) cell.imageCellBackground.frames[i].name = (i < 4 ? "cell_" : "key_") + (RowState)(i % 4);
        Fill(cell);
        game.boxRows = Child(prefab, "boxRows").AddComponent<BoxRowAnswer>();
        game.boxRows.items = Enumerable.Range(0, 8).Select(i =>
        {
            var item = Child(game.boxRows.gameObject, "row" + i).AddComponent<RowAnswerItem>();
            item.row = Child(item.gameObject, "row").AddComponent<RowAnswer>();
            item.row.attachment = Child(item.row.gameObject, "attachment");
            item.row.attachment.AddComponent<UIGrid>().col = 100;
            item.row.prefabItem = cell;
            Fill(item.row);
            return item;
        }).ToList();
        game.boxAnswers = Fill(Child(prefab, "boxAnswers").AddComponent<WELVARIO.FindColumnAnswer.BoxAnswer>(), ("items", 4));
        foreach (var answer in game.boxAnswers.items) answer.container.AddComponent<CanvasGroup>();
        game.soundClickRef = new AssetReferenceT<AudioClip>("column_click");
        game.soundRightRef = new AssetReferenceT<AudioClip>("column_right");
        game.soundWrongRef = new AssetReferenceT<AudioClip>("column_wrong");
        Fill(game);
        return prefab;
    }

    /// <summary>
    /// The golden key: the question with answers A to D and a tally for each, the skip button (a
    /// button on its coloured image), and the result page.
    /// </summary>
    static GameObject TNKSPrefab()
    {
        var prefab = Engine.NewPrefab("TNKS");
        prefab.SetActive(false);
        var game = prefab.AddComponent<TNKSGame>();
        game.boxAnswer = Fill(Child(prefab, "boxAnswer").AddComponent<WELVARIO.TNKS.BoxAnswer>(), ("items", 4));
        foreach (var item in game.boxAnswer.items) QuizTap(item.gameObject, item, nameof(WELVARIO.TNKS.AnswerItem.ExcuteFirst));
        game.btnSkipColor = Child(prefab, "btnSkip").AddComponent<Image>();
        game.btnSkipColor.gameObject.AddComponent<Button>().onClick.AddPersistentListener(game, nameof(TNKSGame.OnSkipClicked));
        game.buttonSkipLabel = Child(game.btnSkipColor.gameObject, "buttonSkipLabel").AddComponent<TextMeshProUGUI>();
        game.boxFinal = Child(prefab, "boxFinal");
        game.contentFinalLabel = Child(game.boxFinal, "contentFinalLabel").AddComponent<TextMeshProUGUI>();
        game.answerTypeLabel = Child(game.boxFinal, "answerTypeLabel").AddComponent<TextMeshProUGUI>();
        game.countChooseLabel = Child(game.boxFinal, "countChooseLabel").AddComponent<TextMeshProUGUI>();
        game.percentLabel = Child(game.boxFinal, "percentLabel").AddComponent<TextMeshProUGUI>();
        Fill(game, ("choosedAnswerLabels", 4));
        return prefab;
    }
}
