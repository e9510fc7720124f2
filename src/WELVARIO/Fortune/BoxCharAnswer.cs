namespace WELVARIO.Fortune
{
    /// <summary>
    /// The answer board, one cell per letter of the answer. A UIGrid on attachment lays the cells
    /// out; the game sets its columns from limitCol so that lines break between words.
    /// </summary>
    public class BoxCharAnswer : BaseAnswersList<ItemCharAnswer, CharAnswerInfo>
    {
        public int limitCol = 10;
    }
}
