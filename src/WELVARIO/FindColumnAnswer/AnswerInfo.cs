using System;

namespace WELVARIO.FindColumnAnswer
{
    /// <summary>
    /// A row answer: the correct one also tells which of its letters, spaces left out, lies in the
    /// keyword column.
    /// </summary>
    [Serializable]
    public class AnswerInfo : FindPicture.AnswerInfo
    {
        public int indexMainChar;
    }
}
