/*
 * Exercises four touch games: TouchAndVote, TouchTheCar, TouchTheChild and TouchTheShape. Play
 * walks to a game's part and waits 6 s for the first question; Keys also checks that the arrow
 * keys leave the part and then comes back. Tests answer through the games' own click methods, run
 * the clock through each reveal, and assert on texts, colours, animator states and positions.
 * Layouts restarts a game's view 20 times and keeps the distinct layouts, which AnswerOrderRules
 * uses to check shuffling and the answer_last rule.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WELVARIO.TouchTheCar;
using WELVARIO.TouchTheChild;
using WELVARIO.TouchTheShape;
using WELVARIO.TouchToVote;
using Xunit;

public class TouchGamesTests
{
    /// <summary>
    /// Made from 255, 78 and 111 over 255; the vote test compares it by ToString, while the car
    /// test compares Color values directly.
    /// </summary>
    static readonly Color Red = new Color(1, 78 / 255f, 111 / 255f, 1);

    /// <summary>Walks on to the game's part and waits until its first question has come in.</summary>
    static T Play<T>(Host host, string type) where T : MonoBehaviour
    {
        host.Run(0.1);
        Host.GoTo(host, type);
        Assert.True(host.RunUntil(() => Host.Active<T>() != null));
        // Six seconds lets the game's opening finish so its first question is on screen.
        host.Run(6);
        return Host.Active<T>();
    }

    /// <summary>→ goes on to the next part and ← back to the one before; then the game starts again.</summary>
    static T Keys<T>(Host host, string type) where T : MonoBehaviour
    {
        // Each arrow press must leave the part; the last Play returns a fresh instance to test
        // with.
        Play<T>(host, type);
        Host.Press(host, KeyCode.RightArrow);
        Assert.False(Host.At(type));
        LessonScene.Instance.PrevPart();
        Play<T>(host, type);
        Host.Press(host, KeyCode.LeftArrow);
        Assert.False(Host.At(type));
        return Play<T>(host, type);
    }

    [Fact]
    public void TheClassVotesThenTheAnswerIsRevealed()
    {
        var host = Host.StartLesson();
        var game = Keys<TouchAndVote>(host, "TouchAndVote");
        var rows = game.imageAnswers.GetComponentsInChildren<TouchAndVoteAnswer>();
        Assert.Equal("Em nên đi bộ ở đâu?", game.textQuestion.text);
        Assert.Equal("ABCD", string.Concat(rows.Select(r => r.textName.text)));
        // The answer row is found by its text, since row letters are shuffled.
        var right = rows.Single(r => r.textValue.text == "Trên vỉa hè");
        var wrong = rows.First(r => r != right);
        wrong.ChangeSelection();
        // Setting the wrong row's slider to half shows 25 votes.
        wrong.slider.value = 0.5f;
        Assert.Equal("25", wrong.textVoted.text);

        game.AnswerClicked();
        host.Run(7);
        // After the reveal the wrong row keeps its 25 votes and turns red, while the correct row
        // shows 0 and keeps another colour.
        Assert.Equal(("TIẾP THEO", "25", "0"), (game.textButtonNext.text, wrong.textVoted.text, right.textVoted.text));
        Assert.Equal(Red.ToString(), wrong.imageValue.color.ToString());
        Assert.NotEqual(Red.ToString(), right.imageValue.color.ToString());
        game.AnswerClicked();
        host.Run(2);
        Assert.Equal("Khi qua đường, em cần nắm tay ai?", game.textQuestion.text);
        // A new question resets every row's fill mask to 0.
        Assert.All(game.imageAnswers.GetComponentsInChildren<TouchAndVoteAnswer>(), r => Assert.Equal(0, r.imageMask.fillAmount));
        game.AnswerClicked();
        host.Run(7);
        game.AnswerClicked();
        Assert.True(host.RunUntil(() => Host.At("TouchTheCar") && Host.Active<TouchTheCarGame>() != null));

        // A game name that QuizPanel does not know loads the vote.
        var panel = LessonScene.Instance.quizPanel;
        // An unknown game name must still load exactly one TouchAndVote.
        panel.StartCoroutine(panel.LoadGame("Đố vui"));
        host.Run(0.2);
        Assert.Single(panel.GetComponentsInChildren<TouchAndVote>(true));
    }

    [Fact]
    public void AWrongCarReversesTheRightOneWinsAndTheThirdTapEndsTheQuestion()
    {
        var host = Host.StartLesson();
        var game = Keys<TouchTheCarGame>(host, "TouchTheCar");
        Assert.Equal("Đèn tín hiệu màu nào cho phép xe đi?", game.TextQuestion.text);
        // A wrong car runs its CarBack state, slides to x = -1400 and turns its answer red within
        // 2 s.
        game.OnClickedCar(0);
        host.Run(2);
        Assert.Equal(("CarBack", -1400f, Red), (game.Cars[0].GetComponent<Animator>().state,
            game.Cars[0].transform.localPosition.x, game.Answers[0].GetComponent<Image>().color));
        // The right car ends at (100, 0, 0), and the button then reads the next label.
        game.OnClickedCar(3);
        host.Run(7);
        Assert.Equal(("Tiếp theo", new Vector3(100, 0, 0)), (game.TextButton.text, game.Cars[3].transform.localPosition));

        game.AnswerClicked();
        host.Run(6);
        Assert.Equal("Khi ngồi sau xe máy, em phải làm gì?", game.TextQuestion.text);
        // The three wrong cars are found by text and tapped, and the third wrong tap ends the
        // question.
        foreach (var i in Enumerable.Range(0, 4).Where(i => game.TextAnswers[i].text != "Đội mũ bảo hiểm")) game.OnClickedCar(i);
        host.Run(7);
        Assert.Equal("Tiếp theo", game.TextButton.text);
        game.AnswerClicked();
        Assert.True(host.RunUntil(() => Host.At("TouchTheChild")));
    }

    [Fact]
    public void AGameWithNoTitleCardStartsOnceItsAssetsHaveLoaded()
    {
        var host = Host.StartLesson();
        // With every part's title blanked, the game must still start and load its car sprites.
        StudyManager.Instance.LessonPlay.parts.ForEach(p => p.title = "");
        var game = Play<TouchTheCarGame>(host, "TouchTheCar");
        Assert.All(game.CarColorImages, image => Assert.NotNull(image.sprite));
    }

    [Fact]
    public void ATouchedKidIsRuledOutThenTheTeacherNamesTheAnswer()
    {
        var host = Host.StartLesson();
        var game = Keys<TouchTheChildGame>(host, "TouchTheChild");
        Assert.Equal("Bạn nào qua đường đúng cách?", game.textQuestion.text);
        // The kid turns red and shakes at once, before any time runs.
        game.OnClickedKid(0);
        Assert.Equal((Color.red, "KidShake"), (game.kidColorImages[0].color, game.kids[0].GetComponent<Animator>().state));

        game.AnswerClicked();
        // After 10.5 s the result is D, kid 0 has moved to y = -600 and answer 3 sits at x = 0.
        host.Run(10.5);
        Assert.Equal(("Tiếp theo", "D", -600f, 0f), (game.textButton.text, game.resultText.text,
            game.kids[0].transform.localPosition.y, game.answers[3].transform.localPosition.x));
        game.AnswerClicked();
        host.Run(3);
        Assert.Equal("Bạn nào ngồi trên ô tô an toàn?", game.textQuestion.text);
        game.AnswerClicked();
        host.Run(10.5);
        game.AnswerClicked();
        Assert.True(host.RunUntil(() => Host.At("TouchTheShape")));
    }

    [Fact]
    public void ATouchedShapeGreysItsCardThenTheRightShapeSmiles()
    {
        var host = Host.StartLesson();
        var game = Keys<TouchTheShapeGame>(host, "TouchTheShape");
        Assert.Equal("Biển báo cấm có hình gì?", game.textQuestion.text);
        // The touched shape's card turns grey (125, 125, 125) and its animator shakes.
        game.OnClickedShape(0);
        Assert.Equal((new Color(125 / 255f, 125 / 255f, 125 / 255f), "ShapeShake"),
            (game.answerBG[0].color, game.shapes[0].GetComponent<Animator>().state));

        game.AnswerClicked();
        host.Run(4);
        // Shape 3 shows the face sprite named here once the answer is revealed.
        Assert.Equal(("Tiếp theo", "TouchTheShapeGame.faceSpriteRefs1"), (game.textButton.text, game.shapeFaces[3].sprite.name));
        game.AnswerClicked();
        host.Run(1.5);
        Assert.Equal("Biển báo nguy hiểm có hình gì?", game.textQuestion.text);
        game.AnswerClicked();
        host.Run(4);
        game.AnswerClicked();
        Assert.True(host.RunUntil(() => Host.At("3")));
    }

    /// <summary>The first question of each game, laid out 20 times: which answers, in which order.</summary>
    static string[] Layouts(Action start, Func<string> layout) =>
        Enumerable.Range(0, 20).Select(_ => { start(); return layout(); }).Distinct().ToArray();

    [Fact]
    public void AnswerOrderRules()
    {
        var host = Host.StartLesson();
        // The vote shuffles every answer, answer_last or not.
        var vote = Play<TouchAndVote>(host, "TouchAndVote");
        // Only the letter on the correct row is compared, so any reshuffle of rows shows up.
        Assert.True(Layouts(vote.StartView, () => vote.imageAnswers.GetComponentsInChildren<TouchAndVoteAnswer>()
            .Single(r => r.textValue.text == "Trên vỉa hè").textName.text).Length > 1);

        // The cars, the kids and the shapes show three of the wrong answers, shuffled, and answer_last puts the answer last.
        var car = Play<TouchTheCarGame>(host, "TouchTheCar");
        Last(Layouts(car.StartView, () => Join(car.TextAnswers)), "Màu xanh");
        var child = Play<TouchTheChildGame>(host, "TouchTheChild");
        Last(Layouts(child.StartView, () => Join(child.textAnswers)), "Bạn đi trên vạch kẻ đường");
        var shape = Play<TouchTheShapeGame>(host, "TouchTheShape");
        Last(Layouts(shape.StartView, () => Join(shape.textAnswers)), "Hình tròn");
    }

    /// <summary>
    /// The bar separator lets Last match a whole final answer.
    /// </summary>
    static string Join(Text[] texts) => string.Join("|", texts.Select(t => t.text));

    static void Last(string[] layouts, string answer)
    {
        Assert.True(layouts.Length > 1);
        // The leading bar means the correct answer must be the entire last entry, not only the end
        // of a longer one.
        Assert.All(layouts, l => Assert.EndsWith("|" + answer, l));
    }
}
