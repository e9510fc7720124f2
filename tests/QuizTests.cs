/*
 * Drives three quiz game types inside a running lesson, then checks how a question container
 * shuffles and marks its data. Each game test walks to a part with Host.GoTo, waits until the
 * first question label has text, and answers through Tap, which runs the host's clock so timed
 * reveals and counters can finish. Assertions read the right and wrong counters, the revealed
 * answer's colour or scale, the answer blocker and the skip button, whose end-screen press moves
 * the lesson to the next part. Prompt waits for both audio prompts before pressing the audio
 * button and returns what Host.Screen shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WELVARIO.QuizMN;
using WELVARIO.QuizMusic;
using WELVARIO.TNDS;
using Xunit;

public class QuizTests
{
    /// <summary>
    /// Calls the button's click listeners directly instead of sending a pointer event, then
    /// advances time by the given seconds so delayed effects have happened before the caller
    /// asserts.
    /// </summary>
    static void Tap(Host host, Component item, double seconds)
    {
        item.GetComponent<Button>().onClick.Invoke();
        host.Run(seconds);
    }

    /// <summary>The audio button replays the question's prompt, once the prompts have loaded from the part's folder.</summary>
    static string Prompt(Host host, QuizMNGame game)
    {
        // If the count never reaches two, RunUntil returns false and the test fails here instead
        // of pressing a button with no prompt to play.
        Assert.True(host.RunUntil(() => game._audioQuestions.Count == 2));
        game.audioButton.onClick.Invoke();
        return Host.Screen;
    }

    [Fact]
    public void TNDSCountsRightAndWrongRevealsOnSkipAndItsEndButtonGoesOn()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "4");
        // The null-conditional yields null while no TNDSGame is active, and that comparison is
        // false, so the wait covers both the game appearing and its question arriving.
        Assert.True(host.RunUntil(() => Host.Active<TNDSGame>()?.mainQuestionLabel.text.Length > 0));
        var game = Host.Active<TNDSGame>();
        // A local function, so each call searches again and finds the correct item of whatever
        // question is current.
        WELVARIO.TNDS.AnswerItem Right() => game.boxAnswer.items.Find(x => x.Data.isCorrect);
        // A wrong tap with 5.1 s to settle leaves the counters at 0 right and 1 wrong.
        Tap(host, game.boxAnswer.items.Find(x => !x.Data.isCorrect), 5.1);
        Assert.Equal(("0", "1"), (game.rightLabel.text, game.wrongLabel.text));
        var first = game.mainQuestionLabel.text;
        // Right after a right tap the blocker locks the answers; the counter and the next question
        // only show after 1.1 s more, about 7 s in all.
        Tap(host, Right(), 6);
        Assert.True(game.boxAnswer.blocker.activeSelf);
        host.Run(1.1);
        Assert.Equal(("1", "1"), (game.rightLabel.text, game.wrongLabel.text));
        Assert.NotEqual(first, game.mainQuestionLabel.text);

        // A skip 0.2 s into a question is enough to turn its correct answer green.
        Tap(host, game.skipButton, 0.2);
        Assert.Equal(Color.green, Right().targetColor.color);
        host.Run(3);
        // A second skip after the reveal ends the game; the last answer stays green and the skip
        // button's label changes.
        Tap(host, game.skipButton, 3.1);
        Assert.True(game.endGame.activeSelf);
        Assert.Equal(Color.green, Right().targetColor.color);
        Assert.Equal("Tiếp Theo", game.skipButton.GetComponentInChildren<TMPro.TMP_Text>().text);
        Tap(host, game.skipButton, 0.1);
        Assert.True(Host.At("5"));

        // Again, each answer right at once: skip stays off through the reveal, and on at the end.
        LessonScene.Instance.PrevPart();
        // After PrevPart the old game object may still be found, so the wait needs both the part
        // name and a filled question label.
        Assert.True(host.RunUntil(() => Host.At("4") && Host.Active<TNDSGame>()?.mainQuestionLabel.text.Length > 0));
        game = Host.Active<TNDSGame>();
        // In each of two rounds skip is still disabled 3 s into the reveal, and 4.1 s more brings
        // the next question.
        for (var i = 0; i < 2; i++)
        {
            Tap(host, Right(), 3);
            Assert.False(game.skipButton.enabled);
            host.Run(4.1);
        }
        // The third right answer reaches the end screen within 2.2 s, with skip enabled again.
        Tap(host, Right(), 2.2);
        Assert.True(game.endGame.activeSelf && game.skipButton.enabled);
    }

    [Fact]
    public void QuizMNPlaysThePromptCountsRightAndWrongAndItsEndButtonGoesOn()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "7");
        Assert.True(host.RunUntil(() => Host.Active<QuizMNGame>()?.mainQuestionLabel.text.Length > 0));
        var game = Host.Active<QuizMNGame>();
        WELVARIO.QuizMN.AnswerItem Right() => game.boxAnswer.items.Find(x => x.Data.isCorrect);
        // Either prompt name is accepted because the first question is not fixed.
        Assert.Matches(@"\[audio\] cau-[12] playing", Prompt(host, game));
        Assert.All(game.boxAnswer.items, x => Assert.NotNull(x.image.sprite));
        Tap(host, game.boxAnswer.items.Find(x => !x.Data.isCorrect), 5.1);
        Assert.Equal(("0", "1"), (game.rightLabel.text, game.wrongLabel.text));
        Tap(host, Right(), 2.7);
        Assert.Equal(("1", "1"), (game.rightLabel.text, game.wrongLabel.text));
        // 2.7 s after a right tap the correct answer is drawn at twice its size, and the skip
        // press later keeps it there.
        Assert.Equal(Vector3.one * 2, Right().transform.localScale);

        host.Run(3);
        Assert.True(game.boxAnswer.blocker.activeSelf);
        host.Run(2);
        Tap(host, game.skipButton, 0.6);
        Assert.Equal(Vector3.one * 2, Right().transform.localScale);
        Assert.True(game.endGame.activeSelf);
        Assert.Equal("Tiếp Theo", game.skipButton.GetComponentInChildren<TMPro.TMP_Text>().text);
        Tap(host, game.skipButton, 0.1);
        Assert.True(Host.At("8"));
    }

    [Fact]
    public void QuizMusicPlaysItsSongAndRevealsTheAnswerAfterThreeWrongTaps()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "8");
        Assert.True(host.RunUntil(() => Host.Active<QuizMusic>()?.mainQuestionLabel.text.Length > 0));
        var game = Host.Active<QuizMusic>();
        Assert.Matches(@"\[audio\] bai-hat-[12] playing", Prompt(host, game));
        // Three wrong taps 5.1 s apart; the half second after the last lets the reveal scale the
        // correct answer up.
        foreach (var item in game.boxAnswer.items.Where(x => !x.Data.isCorrect)) Tap(host, item, 5.1);
        host.Run(0.5);
        Assert.Equal(("0", "3"), (game.rightLabel.text, game.wrongLabel.text));
        Assert.Equal(Vector3.one * 2, game.boxAnswer.items.Find(x => x.Data.isCorrect).transform.localScale);
    }

    /// <summary>
    /// Builds four questions q0 to q3, each with answers a, b, B, b; q0's key "x" equals none of
    /// them while the others' key "b" equals two, so q1 should mark a-, b+, B-, b+.
    /// </summary>
    static List<T> Json<T>(Func<string, string[], string, T> question) =>
        Enumerable.Range(0, 4).Select(n => question("q" + n, new[] { "a", "b", "B", "b" }, n == 0 ? "x" : "b")).ToList();

    [Fact]
    public void TheContainerShufflesQuestionsAndAnswersAndMarksEachAnswerEqualToR()
    {
        var mn = ScriptableObject.CreateInstance<QuizMNContainer>();
        var orders = new HashSet<string>();
        for (var i = 0; i < 10; i++)
        {
            mn.SetData(new WELVARIO.QuizMN.QuestionContainerJson { data = Json((q, a, r) => new WELVARIO.QuizMN.QuestionJson { q = q, a = a, r = r }) });
            var questions = mn.Questions.Select(q => (q.question, q.answer.Select(x => x.answer + (x.isCorrect ? "+" : "-")).ToList()));
            Assert.Equal(new[] { "q0", "q1", "q2", "q3" }, questions.Select(q => q.question).OrderBy(q => q));
            // Ordinal order sorts "B" before lowercase, so a question keyed "b" sorts to
            // "B-a-b+b+" and q0 to "B-a-b-b-", showing marks come from equality with r, case
            // included.
            Assert.All(questions, q => Assert.Equal(q.question == "q0" ? "B-a-b-b-" : "B-a-b+b+", string.Concat(q.Item2.OrderBy(x => x, StringComparer.Ordinal))));
            orders.Add("questions " + string.Join(",", questions.Select(q => q.question)));
            orders.Add("answers " + string.Concat(questions.First(q => q.question == "q0").Item2));
        }
        // Ten rounds must give more than one question order and more than one answer order for q0,
        // which shows both levels are shuffled.
        Assert.True(orders.Count(o => o.StartsWith("questions")) > 1 && orders.Count(o => o.StartsWith("answers")) > 1);
    }
}
