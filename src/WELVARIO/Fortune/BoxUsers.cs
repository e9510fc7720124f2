namespace WELVARIO.Fortune
{
    /// <summary>
    /// The team cards, with the turn held by the team whose UserInfo.turn is set. onDataAction[0]
    /// is told which team plays each time the turn is given.
    /// </summary>
    public class BoxUsers : BaseAnswersList<BoxUser, UserInfo>
    {
        public UserInfo CurrentTurn => DataSource.Find(x => x.turn);

        public void SetCurrentTurn(int index)
        {
            for (int i = 0; i < DataSource.Count; i++)
            {
                DataSource[i].turn = i == index;
            }
        }

        /// <summary>
        /// Redraws the turn marks; with notify, hands the team that plays to onDataAction[0].
        /// </summary>
        public void UpdateTurn(bool notify)
        {
            foreach (var item in GetItemsActive())
            {
                item.SetData(item.Data);
            }
            if (notify)
            {
                onDataAction[0].Invoke(CurrentTurn);
            }
        }

        /// <summary>
        /// The turn passes to the next team, after the last back to the first.
        /// </summary>
        public void NextTurn()
        {
            SetCurrentTurn((DataSource.IndexOf(CurrentTurn) + 1) % DataSource.Count);
            UpdateTurn(true);
        }
    }
}
