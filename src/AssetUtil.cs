using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class AssetUtil
{
  /// <summary>
  /// Maps the lower-cased extension to a decoder, so "Song.MP3" gives MPEG; a null path or any
  /// unlisted extension falls to UNKNOWN.
  /// </summary>
  private static AudioType GetAudioType(string path)
  {
    string extension = Path.GetExtension(path)?.ToLower();

    return extension switch
    {
      ".mp3" => AudioType.MPEG,
      ".wav" => AudioType.WAV,
      ".ogg" => AudioType.OGGVORBIS,
      ".mod" => AudioType.MOD,
      ".aiff" or ".aif" => AudioType.AIFF,
      _ => AudioType.UNKNOWN,
    };
  }

  private static IEnumerator LoadAudioClip(string path, Action<HttpResult<AudioClip>> onDone)
  {
    var audioType = GetAudioType(path);

    // An unknown type fails at once with Code 0 and sends no request. Because this happens before
    // the first yield, the callback runs inside StartCoroutine.
    if (audioType == AudioType.UNKNOWN)
    {
      onDone?.Invoke(new()
      {
        Error = true,
        Code = 0,
        Message = "Unsupported audio format.",
      });

      yield break;
    }

    using (var request = UnityWebRequestMultimedia.GetAudioClip("file://" + path, audioType))
    {
      yield return request.SendWebRequest();

      if (request.result != UnityWebRequest.Result.Success)
      {
        onDone?.Invoke(new()
        {
          Error = true,
          Code = request.responseCode,
          Message = request.error,
        });

        yield break;
      }

      onDone?.Invoke(new()
      {
        Error = false,
        Code = request.responseCode,
        Message = "",
        Data = DownloadHandlerAudioClip.GetContent(request),
      });
    }
  }

  public class AudioClipLoader : CustomYieldInstruction
  {
    public HttpResult<AudioClip> Result { get; private set; }
    public bool IsDone { get; private set; }

    public AudioClipLoader(string url)
    {
      AppManager.Instance.StartCoroutine(LoadAudioClip(url, HandleResponse));
    }

    public override bool keepWaiting
    {
      get
      {
        // Unity polls this every frame and resumes the waiting coroutine once HandleResponse has
        // run.
        return !IsDone;
      }
    }

    public AudioClip AudioClip
    {
      get
      {
        // Null until loading finishes, and stays null on failure, so check Result.Error.
        return Result?.Data;
      }
    }

    private void HandleResponse(HttpResult<AudioClip> res)
    {
      Result = res;
      IsDone = true;
    }
  }


  private static IEnumerator LoadSprite(string path, Action<HttpResult<Sprite>> onDone)
  {
    using (var request = UnityWebRequestTexture.GetTexture("file://" + path))
    {
      yield return request.SendWebRequest();

      if (request.result != UnityWebRequest.Result.Success)
      {
        onDone?.Invoke(new()
        {
          Error = true,
          Code = request.responseCode,
          Message = request.error,
        });

        yield break;
      }

      var tex = DownloadHandlerTexture.GetContent(request);
      var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

      onDone?.Invoke(new()
      {
        Error = false,
        Code = request.responseCode,
        Message = "",
        Data = sprite,
      });
    }
  }

  public class SpriteLoader : CustomYieldInstruction
  {
    public HttpResult<Sprite> Result { get; private set; }
    public bool IsDone { get; private set; }

    public SpriteLoader(string url)
    {
      AppManager.Instance.StartCoroutine(LoadSprite(url, HandleResponse));
    }

    public override bool keepWaiting
    {
      get
      {
        return !IsDone;
      }
    }

    public Sprite Sprite
    {
      get
      {
        return Result?.Data;
      }
    }

    private void HandleResponse(HttpResult<Sprite> res)
    {
      Result = res;
      IsDone = true;
    }
  }

  public static Sprite LoadSpriteFromFile(string path)
  {
    // Returns null for a missing or unreadable file, with no coroutine involved.
    if (!FileUtil.FileExists(path)) { return null; }

    var fileData = FileUtil.ReadAllBytes(path);
    if (fileData == null) { return null; }

    // The 1x1 size is only a placeholder, because LoadImage resizes the texture to the decoded
    // image.
    Texture2D texture = new Texture2D(1, 1);
    texture.LoadImage(fileData);


    // Trims one pixel from every edge: a 64x64 image gives the rect (1, 1, 62, 62), pivoted at its
    // center at 100 pixels per unit.
    return Sprite.Create(texture, new Rect(1f, 1f, texture.width - 2, texture.height - 2), new Vector2(0.5f, 0.5f), 100f);
  }
}
