using UnityEngine;
using UnityEngine.UI;

namespace WELVARIO.Fortune
{
    /// <summary>
    /// One team card: its name, its score and a mark while it has the turn. Also the cards of the
    /// ranking popup.
    /// </summary>
    public class BoxUser : BaseAnswerItem<UserInfo>
    {
        public Text nameLabel;
        public Text scoreLabel;
        public GameObject turnObject;

        public override void SetData(UserInfo data)
        {
            base.SetData(data);
            nameLabel.text = "Đội " + data.id;
            turnObject.SetActive(data.turn);
            UpdateScore();
        }

        public void UpdateScore()
        {
            scoreLabel.text = StringUtil.AddDotMoney(Data.score);
        }
    }
}
