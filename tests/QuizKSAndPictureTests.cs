/*
 * Plays the lesson's two mini-games, the quiz part typed 6 and the picture part typed 1, by
 * invoking their answer items and buttons directly. Engine time is stepped between answers so each
 * answer's feedback finishes before the next check.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WELVARIO.FindPicture;
using WELVARIO.QuizKS;
using Xunit;

public class QuizKSAndPictureTests
{
    [Fact]
    public void QuizKSCountsEachAnswerRevealsOnSkipAndEndsOnTheNextPart()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "6");
        Assert.True(host.RunUntil(() => Host.Active<QuizKSGame>()?.mainQuestionLabel.text.Length > 0));
        var game = Host.Active<QuizKSGame>();
        // Picks the first answer item whose data is marked right, or wrong.
        WELVARIO.QuizKS.AnswerItem Item(bool right) => game.boxAnswer.items.First(x => x.Data.isCorrect == right);
        Item(false).ExecuteFirst();
        host.Run(2.2);
        Assert.Equal(("0", "1"), (game.rightLabel.text, game.wrongLabel.text));
        host.Run(3);
        Item(true).ExecuteFirst();
        host.Run(2.2);
        Assert.Equal(("1", "1"), (game.rightLabel.text, game.wrongLabel.text));
        host.Run(5);
        for (var i = 0; i < 2; i++)
        {
            var right = Item(true);
            // Each skip shows the right answer in green and uses up a question; after two skips
            // the end screen is up.
            game.skipButton.onClick.Invoke();
            host.Run(3.2);
            Assert.Equal(Color.green, right.targetColor.color);
            host.Run(2);
        }
        Assert.True(game.endGame.activeSelf);
        Assert.Equal("Tiếp Theo", game.skipButton.GetComponentInChildren<TextMeshProUGUI>().text);
        // The end screen's next button moves the lesson on to part 7.
        game.endGame.transform.Find("nextButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(host.RunUntil(() => Host.At("7")));
    }

    [Fact]
    public void EachRightAnswerOpensASliceAndTheLastOpensThePicture()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "1");
        Assert.True(host.RunUntil(() => Host.Active<FindPictureGame>()?.picture.sprite != null));
        var game = Host.Active<FindPictureGame>();
        var slices = game.boxSlice.items;
        // Covers writes x for each slice whose cover button is still shown and - for one already
        // opened.
        string Covers() => string.Concat(slices.Select(x => x.button.gameObject.activeSelf ? "x" : "-"));
        void Answer(int slice, bool right)
        {
            slices[slice].button.onClick.Invoke();
            // Clicking a slice leaves only that slice's button interactable, which the index check
            // shows.
            Assert.Equal(slice, slices.FindIndex(x => x.button.interactable));
            game.boxAnswer.items.First(x => x.Data.isCorrect == right).ExecuteFirst();
            host.Run(5.2);
        }
        // A wrong answer opens no slice; the fourth slice is already open here, and once slice 2
        // is answered right every slice is open and the end screen shows.
        Answer(0, false);
        Assert.Equal("xxx-", Covers());
        Answer(0, true);
        Answer(1, true);
        Assert.Equal("--x-", Covers());
        Answer(2, true);
        Assert.Equal("----", Covers());
        Assert.True(game.endGame.activeSelf);
    }
}
