/*
 * Hosts one mini-game prefab at a time under this panel, chosen by a name string. LoadGame maps
 * the name to a GameType and a slot in gameAssetRefs, loads that prefab through Addressables,
 * instantiates it, and waits for the game's own asset loading. OnStartGame, PreloadGame and
 * StartView then look up the matching component on the instance, StartView choosing it by the
 * stored _gameType. The load handle and instance are kept in fields so DestroyGame, also run from
 * OnDestroy, can release and destroy them. LoadGame must have finished before OnStartGame or
 * StartView is called, because both read _gameObject without checking it.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using WELVARIO.TNDS;

public class QuizPanel : MonoBehaviour
{
    /// <summary>
    /// Indexed by the slot numbers that LoadGame picks, which run from 0 to 11, so the array needs
    /// twelve entries for every name to resolve.
    /// </summary>
    public AssetReferenceT<GameObject>[] gameAssetRefs;

    /// <summary>
    /// Written by LoadGame, OnStartGame and PreloadGame, and read only by StartView to decide which
    /// game component to start.
    /// </summary>
    GameType _gameType;
    GameObject _gameObject;

    /// <summary>
    /// A default handle is not valid, so DestroyGame skips the release when no load was ever
    /// started.
    /// </summary>
    AsyncOperationHandle<GameObject> _assetHandle;

    public void DestroyGame()
    {
        // Guards against calling Release on a handle that was never assigned.
        if (_assetHandle.IsValid())
        {
            Addressables.Release(_assetHandle);
        }

        if (_gameObject)
        {
            Destroy(_gameObject);
        }
    }

    /// <summary>
    /// Coroutine that resolves the name, loads and instantiates the prefab, then yields until the
    /// game's extra assets are ready. Word names select the touch games and the strings "1" to "8"
    /// select the others, and slots do not follow name order: "3" gives WHEEL_FORTUNE in slot 4,
    /// while "1" gives FIND_THE_FINAL_PICTURE in slot 6. Any unknown name falls back to
    /// TOUCH_TO_VOTE in slot 0.
    /// </summary>
    public IEnumerator LoadGame(string gameName)
    {
        int index = 0;
        if (gameName == "TouchAndVote")
        {
            _gameType = GameType.TOUCH_TO_VOTE;
            index = 0;
        }
        else if (gameName == "TouchTheCar")
        {
            _gameType = GameType.TOUCH_THE_CAR;
            index = 1;
        }
        else if (gameName == "TouchTheChild")
        {
            _gameType = GameType.TOUCH_THE_CHILD;
            index = 2;
        }
        else if (gameName == "TouchTheShape")
        {
            _gameType = GameType.TOUCH_THE_SHAPE;
            index = 3;
        }
        else if (gameName == "1")
        {
            _gameType = GameType.FIND_THE_FINAL_PICTURE;
            index = 6;
        }
        else if (gameName == "2")
        {
            _gameType = GameType.FIND_COLUM_ANSWER;
            index = 5;
        }
        else if (gameName == "3")
        {
            _gameType = GameType.WHEEL_FORTUNE;
            index = 4;
        }
        else if (gameName == "4")
        {
            _gameType = GameType.TNDS;
            index = 7;
        }
        else if (gameName == "5")
        {
            _gameType = GameType.TNKS;
            index = 8;
        }
        else if (gameName == "6")
        {
            _gameType = GameType.QUIZ_KS;
            index = 9;
        }
        else if (gameName == "7")
        {
            _gameType = GameType.QUIZ_MN;
            index = 10;
        }
        else if (gameName == "8")
        {
            _gameType = GameType.QUIZ_MUSIC;
            index = 11;
        }
        else
        {
            _gameType = GameType.TOUCH_TO_VOTE;
            index = 0;
        }

        // The handle is stored before yielding so DestroyGame can release it even if the panel is
        // torn down mid-load.
        var handle = Addressables.LoadAssetAsync<GameObject>(gameAssetRefs[index]);
        _assetHandle = handle;
        yield return handle;

        // On a failed load the coroutine ends without instantiating, and _gameObject keeps
        // whatever it held before.
        if (handle.Status != AsyncOperationStatus.Succeeded)
            yield break;

        // Parented to this panel's transform so the game appears inside the panel.
        _gameObject = Instantiate(handle.Result, gameObject.transform);

        // The game starts once its own assets have loaded.
        Task loading = LoadGameAssets(index);
        // A coroutine cannot await, so the task is polled once per frame; a faulted or cancelled
        // task also counts as completed and ends the wait.
        while (!loading.IsCompleted)
            yield return null;
    }

    /// <summary>
    /// Only some slots have a game that loads extra assets here. Slots 5 and 6 have no case and
    /// fall through with nothing to wait for.
    /// </summary>
    private Task LoadGameAssets(int index)
    {
        switch (index)
        {
            case 0:
                {
                    var game = _gameObject.GetComponent<TouchAndVote>();
                    if (game)
                        return game.LoadAssetsAsync();
                }
                break;
            case 1:
                {
                    var game = _gameObject.GetComponent<WELVARIO.TouchTheCar.TouchTheCarGame>();
                    if (game)
                        return game.LoadGameAssets();
                }
                break;
            case 2:
                {
                    var game = _gameObject.GetComponent<WELVARIO.TouchTheChild.TouchTheChildGame>();
                    if (game)
                        return game.LoadGameAssets();
                }
                break;
            case 3:
                {
                    var game = _gameObject.GetComponent<WELVARIO.TouchTheShape.TouchTheShapeGame>();
                    if (game)
                        return game.LoadGameAssets();
                }
                break;
            case 4:
                {
                    var game = _gameObject.GetComponent<WELVARIO.Fortune.FortuneWheelGame>();
                    if (game)
                        return game.LoadGameAssets();
                }
                break;
            case 7:
                {
                    var game = _gameObject.GetComponent<TNDSGame>();
                    if (game)
                        return game.LoadGameAssets();
                }
                break;
            case 8:
                {
                    var game = _gameObject.GetComponent<WELVARIO.TNKS.TNKSGame>();
                    if (game)
                        return game.LoadGameAssets();
                }
                break;
            case 9:
                {
                    var game = _gameObject.GetComponent<WELVARIO.QuizKS.QuizKSGame>();
                    if (game)
                        return game.LoadGameAssets();
                }
                break;
            case 10:
                {
                    var game = _gameObject.GetComponent<WELVARIO.QuizMN.QuizMNGame>();
                    if (game)
                        return game.LoadGameAssets();
                }
                break;
            case 11:
                {
                    var game = _gameObject.GetComponent<WELVARIO.QuizMusic.QuizMusic>();
                    if (game)
                        return game.LoadGameAssets();
                }
                break;
        }
        // Reached for slots 5 and 6 and whenever the expected component is missing from the
        // instance, so LoadGame stops waiting on the next check.
        return Task.CompletedTask;
    }

    private void OnDestroy()
    {
        // Releases the prefab handle and destroys the instance together with the panel.
        DestroyGame();
    }

    /// <summary>
    /// Only "7" and "8" have any effect, and every other name leaves _gameType unchanged. The
    /// instance check means a call made before LoadGame has instantiated anything only records the
    /// type.
    /// </summary>
    public void PreloadGame(string gameName)
    {
        if (gameName == "7")
        {
            _gameType = GameType.QUIZ_MN;
            if(_gameObject)
                _gameObject.GetComponent<WELVARIO.QuizMN.QuizMNGame>().PreloadGameData();
        }
        else if (gameName == "8")
        {
            _gameType = GameType.QUIZ_MUSIC;

            if (_gameObject)
                _gameObject.GetComponent<WELVARIO.QuizMusic.QuizMusic>().PreloadGameData();
        }
    }

    /// <summary>
    /// Repeats LoadGame's name mapping without slots. For "6", "7" and "8" it also runs
    /// game-specific setup, calling InitGame(false) on the last two, whereas StartView later calls
    /// InitGame(true). An unknown name again falls back to TOUCH_TO_VOTE.
    /// </summary>
    public void OnStartGame(string gameName)
    {
        if (gameName == "TouchAndVote")
        {
            _gameType = GameType.TOUCH_TO_VOTE;
        }
        else if (gameName == "TouchTheCar")
        {
            _gameType = GameType.TOUCH_THE_CAR;
        }
        else if (gameName == "TouchTheChild")
        {
            _gameType = GameType.TOUCH_THE_CHILD;
        }
        else if (gameName == "TouchTheShape")
        {
            _gameType = GameType.TOUCH_THE_SHAPE;
        }
        else if (gameName == "1")
        {
            _gameType = GameType.FIND_THE_FINAL_PICTURE;
        }
        else if (gameName == "2")
        {
            _gameType = GameType.FIND_COLUM_ANSWER;
        }
        else if (gameName == "3")
        {
            _gameType = GameType.WHEEL_FORTUNE;
        }
        else if (gameName == "4")
        {
            _gameType = GameType.TNDS;
        }
        else if (gameName == "5")
        {
            _gameType = GameType.TNKS;
        }
        else if (gameName == "6")
        {
            _gameType = GameType.QUIZ_KS;
            _gameObject.GetComponent<WELVARIO.QuizKS.QuizKSGame>().LoadData();
        }
        else if (gameName == "7")
        {
            _gameType = GameType.QUIZ_MN;
            _gameObject.GetComponent<WELVARIO.QuizMN.QuizMNGame>().InitGame(false);
        }
        else if (gameName == "8")
        {
            _gameType = GameType.QUIZ_MUSIC;
            _gameObject.GetComponent<WELVARIO.QuizMusic.QuizMusic>().InitGame(false);
        }
        else
        {
            _gameType = GameType.TOUCH_TO_VOTE;
        }

        // The instance is activated only after the per-game setup above has run.
        _gameObject.SetActive(true);
    }


    /// <summary>
    /// Dispatches on the type recorded by the last LoadGame, OnStartGame or PreloadGame call.
    /// TOUCH_TO_VOTE and the default case both call TouchAndVote.StartView, the two Find games use
    /// StartGame and RestartGame, and the TNDS, TNKS and quiz games use InitGame.
    /// </summary>
    public void StartView()
    {
        switch (_gameType)
        {
            case GameType.TOUCH_TO_VOTE:
                {
                    var touchAndVote = _gameObject.GetComponent<TouchAndVote>();
                    touchAndVote.StartView();
                }
                break;
            case GameType.FIND_THE_FINAL_PICTURE:
                {
                    var game = _gameObject.GetComponent<WELVARIO.FindPicture.FindPictureGame>();
                    game.StartGame();
                }
                break;
            case GameType.FIND_COLUM_ANSWER:
                {
                    var game = _gameObject.GetComponent<WELVARIO.FindColumnAnswer.FindColumnAnswerGame>();
                    game.RestartGame();
                }
                break;
            case GameType.TOUCH_THE_CAR:
                {
                    var game = _gameObject.GetComponent<WELVARIO.TouchTheCar.TouchTheCarGame>();
                    game.StartView();
                }
                break;
            case GameType.TNDS:
                {
                    var game = _gameObject.GetComponent<TNDSGame>();
                    game.InitGame();
                }
                break;
            case GameType.TNKS:
                {
                    var game = _gameObject.GetComponent<WELVARIO.TNKS.TNKSGame>();
                    game.InitGame();
                }
                break;
            case GameType.QUIZ_KS:
                {
                    var game = _gameObject.GetComponent<WELVARIO.QuizKS.QuizKSGame>();
                    game.InitGame();
                }
                break;
            case GameType.QUIZ_MN:
                {
                    var game = _gameObject.GetComponent<WELVARIO.QuizMN.QuizMNGame>();
                    // Passes true here, while OnStartGame passes false for the same game.
                    game.InitGame(true);
                }
                break;
            case GameType.QUIZ_MUSIC:
                {
                    var game = _gameObject.GetComponent<WELVARIO.QuizMusic.QuizMusic>();
                    game.InitGame(true);
                }
                break;
            case GameType.WHEEL_FORTUNE:
                {
                    var game = _gameObject.GetComponent<WELVARIO.Fortune.FortuneWheelGame>();
                    game.StartView();
                }
                break;
            case GameType.TOUCH_THE_SHAPE:
                {
                    var game = _gameObject.GetComponent<WELVARIO.TouchTheShape.TouchTheShapeGame>();
                    game.StartView();
                }
                break;
            case GameType.TOUCH_THE_CHILD:
                {
                    var game = _gameObject.GetComponent<WELVARIO.TouchTheChild.TouchTheChildGame>();
                    game.StartView();
                }
                break;
            default:
                {
                    var touchAndVote = _gameObject.GetComponent<TouchAndVote>();
                    touchAndVote.StartView();
                }
                break;
        }
    }
}
