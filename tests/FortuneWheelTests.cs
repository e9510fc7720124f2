using System;
using System.Linq;
using UnityEngine.UI;
using WELVARIO.Fortune;
using Xunit;

public class FortuneWheelTests
{
    static FortuneWheelGame Open(Host host)
    {
        Host.GoTo(host, "3");
        Assert.True(host.RunUntil(() => Host.Active<FortuneWheelGame>()?.popUpChooseUsers.gameObject.activeSelf == true));
        return Host.Active<FortuneWheelGame>();
    }

    /// <summary>Spins to the slice of that value, steered through the wheel's own conditionResult.</summary>
    static void Spin(Host host, FortuneWheelGame game, string value)
    {
        game.spin.conditionResult = i => game.container.slices[i].value == value;
        game.StartRoll();
        host.Run(game.spin.duration + 0.2);
    }

    static void Pick(Host host, FortuneWheelGame game, string letter)
    {
        game.boxChooseChar.Items.Find(x => x.Data.value == letter).GetComponent<Button>().onClick.Invoke();
        host.Run(5);
    }

    [Fact]
    public void TwoTeamsSpinPickALetterThenTheAnswerAndRankingShow()
    {
        var host = Host.StartLesson();
        var game = Open(host);
        game.tabChooses[1].onClick.Invoke();
        host.Run(0.5);
        Assert.Equal(new[] { "Đội 1", "Đội 2" }, game.boxUsers.GetItemsActive().Select(x => x.nameLabel.text));
        var answer = string.Concat(game.boxAnswer.DataSource.Select(x => x.strValue));
        Assert.All(game.boxAnswer.GetItemsActive(), x => Assert.Equal("", x.charText.text));

        Spin(host, game, "+300");
        var letter = answer.Substring(0, 1);
        Pick(host, game, letter);
        var matches = answer.Count(c => c.ToString() == letter);
        Assert.Equal(matches, game.boxAnswer.GetItemsActive().Count(x => x.charText.text == letter));
        Assert.Equal((300 * matches).ToString(), game.boxUsers.Items[0].scoreLabel.text);

        game.ShowAnswer();
        host.Run(5);
        Assert.Equal(answer, string.Concat(game.boxAnswer.GetItemsActive().Select(x => x.charText.text)));
        Assert.True(game.popUpEnd.gameObject.activeSelf);
        Assert.Equal(("Đội 1", (300 * matches).ToString()), (game.usersFinal[0].nameLabel.text, game.usersFinal[0].scoreLabel.text));
    }

    [Fact]
    public void TheWheelScoresDoublesHalvesGivesAndLosesTurns()
    {
        var host = Host.StartLesson();
        var game = Open(host);
        game.ChooseUserCount(1);
        // A first word longer than the line limit gets a line of its own.
        game.SetQuestionInfo(new QuestionWheel { question = "Câu hỏi thử", answer = "XEĐẠPĐIỆNTỬ AN" });
        Assert.Equal(11, game.boxAnswer.attachment.GetComponent<UIGrid>().col);
        game.SetQuestionInfo(new QuestionWheel { question = "Câu hỏi thử", answer = "NAM ANH" });
        (int, string) State() => (game.CurrentTurn.score, game.CurrentTurn.id);

        // SCORE: the slice's points per matched letter; a match keeps the turn.
        Spin(host, game, "+100");
        Pick(host, game, "N");
        Assert.Equal((200, "1"), State());
        // DOUBLE: the team's own score per matched letter.
        Spin(host, game, "x2");
        Pick(host, game, "A");
        Assert.Equal((600, "1"), State());
        // DIVINE: a match leaves the score and keeps the turn; a miss halves it, and the turn passes.
        Spin(host, game, "Chia đôi");
        Pick(host, game, "H");
        Assert.Equal((600, "1"), State());
        Spin(host, game, "Chia đôi");
        Pick(host, game, "X");
        Assert.Equal((0, "2"), State());
        Assert.Equal(300, game.boxUsers.DataSource[0].score);

        // A team with no points cannot land on DOUBLE or DIVINE.
        int Slice(WheelType type) => Array.FindIndex(game.container.slices, s => s.type == type);
        Assert.Equal((false, false, true), (game.CheckResultSpin(Slice(WheelType.DOUBLE)),
            game.CheckResultSpin(Slice(WheelType.DIVINE)), game.CheckResultSpin(Slice(WheelType.SCORE))));

        // MORE_TURN: after a miss the same team spins again; LOST_TURN passes the turn at once.
        Spin(host, game, "Thêm lượt");
        Pick(host, game, "Y");
        Assert.Equal((0, "2"), State());
        Spin(host, game, "Mất lượt");
        host.Run(2.2);
        Assert.Equal((300, "1"), State());

        // The last letter completes the answer and the ranking shows.
        Spin(host, game, "+500");
        Pick(host, game, "M");
        Assert.True(game.popUpEnd.gameObject.activeSelf);
        Assert.Equal(new[] { "Đội 1: 800", "Đội 2: 0" }, game.usersFinal.Take(2).Select(x => x.nameLabel.text + ": " + x.scoreLabel.text));
    }
}
