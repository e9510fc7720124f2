/*
 * Tests two lesson games through a Host harness that advances simulated time: a crossword whose
 * solved rows reveal a vertical keyword, and a poll that tallies picks. The first two tests start
 * a lesson, jump to a part, wait for the game to become active, and then drive it by invoking item
 * clicks. Between clicks they advance time by fixed amounts so animations and delays finish before
 * the assertions run. The last test instead loads a game prefab directly and feeds it JSON, with
 * no lesson running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using WELVARIO.FindColumnAnswer;
using WELVARIO.TNKS;
using Xunit;

public class ColumnAndKeyTests
{
    /// <summary>The letters a row shows, hidden ones left out.</summary>
    static string Letters(RowAnswerItem row) => string.Concat(row.row.GetItemsActive().Select(c => c.valueLabel.text));

    /// <summary>A game prefab of QuizPanel's slots, instantiated without a lesson.</summary>
    static T Spawn<T>(Host host, int slot) where T : Component
    {
        var handle = Addressables.LoadAssetAsync<GameObject>("game_" + slot);
        // Advances the host so the asynchronous load can complete before Result is read.
        host.Run(0.1);
        return Object.Instantiate(handle.Result).GetComponent<T>();
    }

    [Fact]
    public void TheCrosswordOpensRowsOnRightAnswersThenShowsTheKeywordColumn()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "2");
        Assert.True(host.RunUntil(() => Host.Active<FindColumnAnswerGame>()?.popupMainQuestion.gameObject.activeSelf == true));
        var game = Host.Active<FindColumnAnswerGame>();
        Assert.StartsWith("Từ khóa hàng dọc", game.mainQuestionLabel.text);
        game.popupMainQuestion.Close();
        host.Run(0.5);
        // Only rows active in the hierarchy count, and this part is expected to show three.
        var rows = game.boxRows.items.FindAll(r => r.gameObject.activeInHierarchy);
        Assert.Equal(3, rows.Count);

        rows[0].row.items[0].ExecuteFirst();
        host.Run(0.6);
        Assert.Equal("Người đi bộ sang đường ở đâu?", game.questionLabel.text);
        Assert.Equal(new[] { "GIỮA NGÃ TƯ", "VẠCH KẺ ĐƯỜNG", "LÒNG ĐƯỜNG", "GẦM CẦU" }, game.boxAnswers.items.Select(a => a.answerLabel.text));
        // Index 0 is a wrong answer: it plays the wrong sound and leaves the row blank, and once
        // the blocker lifts another pick is allowed.
        game.boxAnswers.items[0].ExecuteFirst();
        host.Run(2.2);
        Assert.Equal("column_wrong", AudioManager.Instance.tapPlayer.clip.name);
        host.Run(3);
        Assert.False(game.boxAnswers.blocker.activeSelf);
        Assert.Equal("", Letters(rows[0]));
        game.boxAnswers.items[1].ExecuteFirst();
        host.Run(2.2);
        Assert.Equal("VẠCHKẺĐƯỜNG", Letters(rows[0]));

        // Each pair is a row index and the index of its right answer; the 3-second wait first lets
        // the previous row finish.
        foreach (var (row, right) in new[] { (1, 2), (2, 3) })
        {
            host.Run(3);
            rows[row].row.items[0].ExecuteFirst();
            host.Run(0.6);
            game.boxAnswers.items[right].ExecuteFirst();
            host.Run(2.2);
        }
        Assert.Equal(new[] { "VẠCHKẺĐƯỜNG", "VỈAHÈ", "XANH" }, rows.Select(Letters));
        host.Run(1);
        Assert.True(game.blocker.activeSelf);
        // The main-character cell of each row, read top to bottom, spells the keyword column.
        Assert.Equal("ĐÈN", string.Concat(rows.Select(r => r.row.GetItemsActive().Single(c => c.Data.mainChar).valueLabel.text)));
    }

    [Fact]
    public void TheGoldenKeyTalliesPicksByPositionAndPagesTheResultsDownToTheNextPart()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "5");
        Assert.True(host.RunUntil(() => Host.Active<TNKSGame>()?.mainQuestionLabel.text.Length > 0));
        var game = Host.Active<TNKSGame>();
        // Picks 1, 1, 0 give B two votes and A one, so the tally labels by position read 1, 2, 0,
        // 0.
        foreach (var pick in new[] { 1, 1, 0 })
        {
            game.boxAnswer.items[pick].ExcuteFirst();
            host.Run(1.1);
            game.OnSkipClicked();
        }
        Assert.Equal(new[] { "1", "2", "0", "0" }, game.choosedAnswerLabels.Select(l => l.text));

        var pages = new List<string>();
        // There is one result page per answer, ordered by count, and each skip turns the page. B's
        // 2 of 3 shows 66%, so the percentage is not rounded up.
        for (var i = 0; i < 4; i++)
        {
            host.Run(0.3);
            pages.Add($"{game.answerTypeLabel.text} {game.countChooseLabel.text} {game.percentLabel.text}");
            if (i == 0) Assert.StartsWith("Em biết nhờ người lớn", game.contentFinalLabel.text);
            game.OnSkipClicked();
        }
        Assert.Equal(new[] { "Đáp Án: B 2 66%", "Đáp Án: A 1 33%", "Đáp Án: C 0 0%", "Đáp Án: D 0 0%" }, pages);
        // Skipping past the last page moves the lesson on to part 6.
        Assert.True(host.RunUntil(() => Host.At("6")));
    }

    [Fact]
    public void TheGoldenKeyWithNoPickReadsZeroPercent()
    {
        var host = new Host();
        var poll = Spawn<TNKSGame>(host, 8);
        poll.gameObject.SetActive(true);
        poll.container.SetData(JsonUtility.FromJson<WELVARIO.TNKS.QuestionContainerJson>(
            "{\"data\":[{\"q\":\"Em đi học bằng gì?\",\"a\":[\"Đi bộ\",\"Xe đạp\",\"Xe buýt\",\"Ô tô\"]}],\"final\":[\"a\",\"b\",\"c\",\"d\"]}"));
        poll.StartGame();
        // Moving past the only question with nothing picked reaches the results, where zero picks
        // out of zero must read 0%.
        poll.NexQuestion();
        host.Run(0.3);
        Assert.Equal(("a", "Đáp Án: A", "0", "0%"), (poll.contentFinalLabel.text, poll.answerTypeLabel.text, poll.countChooseLabel.text, poll.percentLabel.text));
    }
}
