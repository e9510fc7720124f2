// The wheel game's prefab (QuizPanel slot 4): the team cards, the answer board, the letter keys,
// the wheel with the slices of its WheelContainer asset, and the popups; its sounds load as blanks.
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityStandIn;
using WELVARIO.Fortune;

public static partial class Scenes
{
    /// <summary>
    /// Pools for the team cards and answer cells, the keys wired to ItemChar.ExecuteFirst, the turn
    /// event wired to UpdateTurn, and the lose effect that passes the turn on after 2 s.
    /// </summary>
    static GameObject FortuneWheelPrefab()
    {
        var prefab = Engine.NewPrefab("FortuneWheel");
        var game = prefab.AddComponent<FortuneWheelGame>();
        game.winSoundRef = new AssetReferenceT<AudioClip>("wheel_win");
        game.loseSoundRef = new AssetReferenceT<AudioClip>("wheel_lose");
        game.clickSoundRef = new AssetReferenceT<AudioClip>("wheel_click");
        game.container = WheelAsset();
        game.spin = Child(prefab, "spin").AddComponent<SpinWheelManager>();
        game.spin.prefabSegment = Engine.NewPrefab("Segment").AddComponent<Image>();
        Child(game.spin.prefabSegment.gameObject, "text").AddComponent<Text>();
        Fill(game.spin, ("items", game.container.slices.Length));
        game.boxUsers = Child(prefab, "boxUsers").AddComponent<BoxUsers>();
        game.boxUsers.prefabItem = Fill(Engine.NewPrefab("BoxUser").AddComponent<BoxUser>());
        game.boxUsers.onDataAction.Add(new UnityEventObject());
        Fill(game.boxUsers).onDataAction[0].AddPersistentListener(game, nameof(FortuneWheelGame.UpdateTurn));
        game.boxAnswer = Child(prefab, "boxAnswer").AddComponent<BoxCharAnswer>();
        game.boxAnswer.prefabItem = Fill(Engine.NewPrefab("ItemCharAnswer").AddComponent<ItemCharAnswer>());
        Fill(game.boxAnswer).attachment.AddComponent<UIGrid>().col = game.boxAnswer.limitCol;
        game.boxChooseChar = Child(prefab, "boxChooseChar").AddComponent<BoxChar>();
        var key = game.boxChooseChar.prefabItem = Fill(Engine.NewPrefab("ItemChar").AddComponent<ItemChar>());
        key.gameObject.AddComponent<Button>().onClick.AddPersistentListener(key, nameof(ItemChar.ExecuteFirst));
        Fill(game.boxChooseChar);
        game.popUpChooseUsers = WheelPopup(prefab, "popUpChooseUsers", "Chọn số đội chơi");
        game.tabChooses = Enumerable.Range(1, 4).Select(n =>
        {
            var tab = Child(game.popUpChooseUsers.gameObject, "tab" + n);
            Child(tab, "text").AddComponent<Text>().text = n + " đội";
            return tab.AddComponent<Button>();
        }).ToArray();
        game.popUpEnd = WheelPopup(prefab, "popUpEnd", "Bảng xếp hạng");
        game.usersFinal = Enumerable.Range(0, 3).Select(i => Fill(Child(game.popUpEnd.gameObject, "usersFinal" + i).AddComponent<BoxUser>())).ToArray();
        game.popUpAttention = WheelPopup(prefab, "popUpAttention", "Chú ý");
        Fill(game);
        game.currentScoreTeam.gameObject.SetActive(false);
        game.winOutLineBoxEffect.gameObject.SetActive(false);
        var lose = game.loseEffect.AddComponent<ParticleSystemAutoDestroy>();
        lose.forceDestroyAfter = 2;
        Fill(lose).onDestroy.AddPersistentListener(game, nameof(FortuneWheelGame.CheckNextTurn));
        game.loseEffect.SetActive(false);
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>The WheelContainer asset: its slices in wheel order, the rates summing to 1.</summary>
    static WheelContainer WheelAsset()
    {
        var asset = ScriptableObject.CreateInstance<WheelContainer>();
        asset.name = "WheelContainer";
        asset.slices = new (WheelType type, string value, float rate)[]
        {
            (WheelType.SCORE, "+100", 0.2f), (WheelType.DOUBLE, "x2", 0.1f), (WheelType.SCORE, "+200", 0.15f),
            (WheelType.LOST_TURN, "Mất lượt", 0.05f), (WheelType.SCORE, "+300", 0.15f), (WheelType.DIVINE, "Chia đôi", 0.1f),
            (WheelType.SCORE, "+500", 0.1f), (WheelType.MORE_TURN, "Thêm lượt", 0.1f), (WheelType.LUCKY, "May mắn", 0.05f),
        }.Select(s => new WheelSlice { type = s.type, value = s.value, rate = s.rate }).ToArray();
        return asset;
    }

    /// <summary>A popup with its title, hidden until the game shows it.</summary>
    static UIElement WheelPopup(GameObject parent, string name, string title)
    {
        var popup = Child(parent, name).AddComponent<UIElement>();
        Child(popup.gameObject, "title").AddComponent<Text>().text = title;
        popup.gameObject.SetActive(false);
        return Fill(popup);
    }
}
