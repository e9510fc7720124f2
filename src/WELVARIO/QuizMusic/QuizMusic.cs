namespace WELVARIO.QuizMusic
{
    /// <summary>
    /// The music quiz: QuizMN's picture quiz, where each question's audio is the music to
    /// recognise.
    /// </summary>
    public class QuizMusic : QuizMN.QuizMNGame
    {
    }
}
