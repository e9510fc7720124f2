using System;

namespace WELVARIO.FindColumnAnswer
{
    /// <summary>
    /// The answer panel of FindPicture (A to D, a 2 s clock, then three flashes), fed with this
    /// game's answers.
    /// </summary>
    public class BoxAnswer : FindPicture.BoxAnswer
    {
        public void SetData(AnswerInfo[] answerInfos, Action<AnswerInfo> onChoose)
        {
            base.SetData(answerInfos, x => onChoose((AnswerInfo)x));
        }
    }
}
