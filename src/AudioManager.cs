/*
 * Plays the app's sounds through separate AudioSources: one shared by taps and effects, one for
 * intro clips, one for background music, and indexed music channels created on demand. Background
 * music works as a playlist. PlayBackgroundSound picks a file path from AppManager, or else the
 * next Addressables reference, and starts it without looping. StartWaitForBackgroundEnd then
 * schedules a coroutine that calls PlayBackgroundSound again when the clip should end. Pausing
 * records whether that coroutine was running so ResumeBackgroundMusic can restart it, and the
 * on/off flags and background volume are read from PlayerPrefs in Start and written by the
 * setters.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class AudioManager : Singleton<AudioManager>
{
    bool _isBackgroundEnabled;
    bool _isActionEnabled;
    public AudioClip tapSound;
    public AudioSource tapPlayer;
    public AudioSource backgroundPlayer;
    public AudioSource introPlayer;
    /// <summary>
    /// Channels are keyed by a caller-chosen index, and each AudioSource lives on its own child
    /// GameObject created by PlayMusicChannel.
    /// </summary>
    Dictionary<int, AudioSource> _audioChanels;
    public List<AssetReferenceT<AudioClip>> introGameRefs;
    public List<AssetReferenceT<AudioClip>> bgSoundRefs;
    /// <summary>
    /// Kept so the previous Addressables load can be released before the next background or intro
    /// clip is loaded, and again when this object is destroyed.
    /// </summary>
    AsyncOperationHandle<AudioClip> _bgHandle;
    AsyncOperationHandle<AudioClip> _introGameHandle;
    /// <summary>
    /// Holds only clips loaded from files; PlayBackgroundSound destroys it before picking the next
    /// track, whereas Addressables clips are released through their handle instead.
    /// </summary>
    AudioClip _bgAudioClip;
    AudioClip _introGameAudioClip;
    Coroutine _waitEndRoutine;
    /// <summary>
    /// True when PauseBackgroundSound stopped a running end-watcher, which tells
    /// ResumeBackgroundMusic to start a new one.
    /// </summary>
    bool _isCountinueBgSound = false;

    /// <summary>
    /// Both switches default to enabled (1) when nothing is saved, and the intro player shares the
    /// saved background volume. The asset references are shuffled once here, so the fallback
    /// playlist order differs per run but then repeats.
    /// </summary>
    void Start()
    {
        _audioChanels = new Dictionary<int, AudioSource>();
        _isActionEnabled = PlayerPrefs.GetInt(AppConstants.KeySoundAction, 1) != 0;
        _isBackgroundEnabled = PlayerPrefs.GetInt(AppConstants.KeySoundBackground, 1) != 0;
        backgroundPlayer.volume = PlayerPrefs.GetFloat(AppConstants.KeySoundBackgroundVolume, 1f);
        introPlayer.volume = PlayerPrefs.GetFloat(AppConstants.KeySoundBackgroundVolume, 1f);
        bgSoundRefs.ShuffleInPlace();
        tapPlayer.clip = tapSound;
    }

    void OnDestroy()
    {
        ReleaseBackgroundHandle();
        ReleaseIntroGameHandle();
    }

    void ReleaseBackgroundHandle()
    {
        // A handle from before the first load is not valid, so nothing is released on the first
        // call.
        if (!_bgHandle.IsValid()) return;

        Addressables.Release(_bgHandle);
        Debug.Log("Destroy background AudioClip asset ref");
    }

    void ReleaseIntroGameHandle()
    {
        if (!_introGameHandle.IsValid()) return;

        Addressables.Release(_introGameHandle);
        Debug.Log("Destroy intro game AudioClip asset ref");
    }

    /// <summary>
    /// Starts at -1 so the first increment in PlayBackgroundSoundFromAssetRef selects index 0.
    /// </summary>
    int _bgAudioClipIndex = -1;

    public void PlayIntroGameSound()
    {
        // Intro clips follow the background-music switch, not the action switch.
        if (!_isBackgroundEnabled) return;

        ReleaseIntroGameHandle();
        AssetReferenceT<AudioClip> assetRef = introGameRefs.GetRandom();
        _introGameHandle = Addressables.LoadAssetAsync<AudioClip>(assetRef);
        // A failed load leaves the intro player's clip unchanged; on success the clip plays once
        // without looping.
        _introGameHandle.Completed += (AsyncOperationHandle<AudioClip> handle) =>
        {
            Debug.Log("Start play intro sound: " + AsyncOperationStatus.Succeeded);
            if (handle.Status != AsyncOperationStatus.Succeeded) return;
            _introGameAudioClip = handle.Result;
            Debug.Log("Start play intro sound");
            introPlayer.clip = _introGameAudioClip;
            introPlayer.loop = false;
            introPlayer.Play();
        };
    }

    public void PlayTapSound()
    {
        if (!_isActionEnabled) return;
        // Stopping first makes a repeated tap restart the sound from its beginning instead of
        // being ignored.
        if (tapPlayer.isPlaying)
        {
            tapPlayer.Stop();
        }
        if (tapPlayer.clip != tapSound)
        {
            tapPlayer.clip = tapSound;
        }
        tapPlayer.Play();
    }

    public void PlayEffectSound(AudioClip audioClip)
    {
        // Effects share tapPlayer with the tap sound, so an effect cuts off a playing tap and vice
        // versa; a null clip is ignored.
        if (!_isActionEnabled || !audioClip) return;
        if (tapPlayer.isPlaying)
        {
            tapPlayer.Stop();
        }
        if (tapPlayer.clip != audioClip)
        {
            tapPlayer.clip = audioClip;
        }
        tapPlayer.Play();
    }

    public void StopBackgroundSound()
    {
        if (backgroundPlayer.isPlaying)
        {
            backgroundPlayer.Stop();
            // Clearing the end-watcher keeps it from starting the next track after this stop.
            ClearWaitForBackgroundEnd();
        }
    }

    public void PauseBackgroundSound()
    {
        if (backgroundPlayer.isPlaying)
        {
            // ClearWaitForBackgroundEnd resets the flag and then reports whether it stopped a
            // watcher, so this assignment leaves the flag true only if one was running.
            _isCountinueBgSound = ClearWaitForBackgroundEnd();
            backgroundPlayer.Pause();
        }
    }

    void PlayBackgroundSoundFromAssetRef()
    {
        // Cycles through the shuffled list: with 3 references the indices run 0, 1, 2, 0, and so
        // on. An empty list returns without loading anything.
        _bgAudioClipIndex += 1;
        if (_bgAudioClipIndex >= bgSoundRefs.Count)
        {
            if (bgSoundRefs.Count == 0) return;
            _bgAudioClipIndex = 0;
        }
        AssetReferenceT<AudioClip> assetRef = bgSoundRefs[_bgAudioClipIndex];
        // A null or invalid reference skips this turn, but the index has already advanced, so the
        // next call tries the following entry.
        if (assetRef == null || !assetRef.RuntimeKeyIsValid()) return;
        _bgHandle = Addressables.LoadAssetAsync<AudioClip>(assetRef);
        _bgHandle.Completed += (AsyncOperationHandle<AudioClip> handle) =>
        {
            if (handle.Status != AsyncOperationStatus.Succeeded) return;
            // Plays without looping and starts the end-watcher, which continues the playlist.
            PlayBackgroundSound(handle.Result, false, StartWaitForBackgroundEnd);
        };
    }

    IEnumerator PlayBackgroundSoundFromFile(string audioPath)
    {
        AssetUtil.AudioClipLoader loader = new AssetUtil.AudioClipLoader(audioPath);
        yield return loader;
        // On a load error nothing plays, and the playlist stops until another call starts it.
        if (!loader.Result.Error)
        {
            _bgAudioClip = loader.AudioClip;
            PlayBackgroundSound(loader.AudioClip, false, StartWaitForBackgroundEnd);
        }
    }

    IEnumerator WaitForBackgroundEnd()
    {
        // Read when the watcher starts, so after a resume this is the paused position rather than
        // zero.
        float currentTime = backgroundPlayer.time;
        // Remaining time in real seconds. The clip time left is divided by pitch, so a 120 s clip at
        // pitch 2, played from 10 s, gives (120 - 10) / 2 = 55 s.
        float waitTime = (backgroundPlayer.clip.length - currentTime) / backgroundPlayer.pitch;
        Debug.Log("Stop after " + waitTime + "s. Current time: " + currentTime + "s");
        yield return new WaitForSeconds(waitTime);
        // Starts the next track, which in turn starts a new watcher.
        PlayBackgroundSound();
    }

    void StartWaitForBackgroundEnd()
    {
        _waitEndRoutine = StartCoroutine(WaitForBackgroundEnd());
    }

    bool ClearWaitForBackgroundEnd()
    {
        // Reset on every call, so a stop or a new track forgets any earlier pause.
        _isCountinueBgSound = false;
        bool success = false;
        if (_waitEndRoutine != null)
        {
            success = true;
            StopCoroutine(_waitEndRoutine);
            _waitEndRoutine = null;
            Debug.Log("Destroy backgroung music watcher");
        }
        return success;
    }

    public void ForcePlayBackgroundSound()
    {
        // Clearing the old watcher before picking a new track keeps its timer from cutting the new
        // track short.
        if (backgroundPlayer.isPlaying)
        {
            backgroundPlayer.Stop();
            ClearWaitForBackgroundEnd();
        }
        PlayBackgroundSound();
    }

    public void PlayBackgroundSound()
    {
        if (!_isBackgroundEnabled) return;
        // Released before every new pick, including when the next track comes from a file.
        ReleaseBackgroundHandle();
        if (_bgAudioClip)
        {
            Destroy(_bgAudioClip);
            Debug.Log("Destroy background AudioClip");
        }
        // A null or empty path from AppManager falls back to the bundled Addressables list.
        string audioPath = AppManager.Instance.GetRandomBackgroundAudioClip();
        if (string.IsNullOrEmpty(audioPath))
        {
            PlayBackgroundSoundFromAssetRef();
            return;
        }
        StartCoroutine(PlayBackgroundSoundFromFile(audioPath));
    }

    /// <summary>
    /// Plays any clip directly and does not check the background switch. By default it loops and
    /// starts no watcher; the playlist instead passes loop false and StartWaitForBackgroundEnd.
    /// </summary>
    public void PlayBackgroundSound(AudioClip audioClip, bool loop = true, System.Action playAction = null)
    {
        if (backgroundPlayer.isPlaying)
        {
            backgroundPlayer.Stop();
            // The old watcher is cleared before playAction can start a new one, so at most one
            // watcher runs.
            ClearWaitForBackgroundEnd();
        }
        backgroundPlayer.clip = audioClip;
        backgroundPlayer.loop = loop;
        backgroundPlayer.Play();
        playAction?.Invoke();
    }

    public float GetBackgroundVolume()
    {
        return backgroundPlayer.volume;
    }

    public void SetBackgroundVolume(float volume, bool save = true)
    {
        // Clamps to 0..1, so 1.5 becomes 1 and -0.2 becomes 0. At 0 the background player is also
        // muted, while the intro player only gets the volume. With save false the value is a
        // preview that ResetBackgroundVolume can undo.
        if (volume < 0f)
        {
            volume = 0f;
        }
        else if (volume > 1f)
        {
            volume = 1f;
        }
        backgroundPlayer.volume = volume;
        backgroundPlayer.mute = !(volume > 0f);
        introPlayer.volume = volume;
        if (save)
        {
            PlayerPrefs.SetFloat(AppConstants.KeySoundBackgroundVolume, volume);
        }
    }

    public void ResetBackgroundVolume()
    {
        if (backgroundPlayer)
        {
            // Restores the saved value, undoing an unsaved preview from SetBackgroundVolume.
            float volume = PlayerPrefs.GetFloat(AppConstants.KeySoundBackgroundVolume, 1f);
            backgroundPlayer.volume = volume;
            backgroundPlayer.mute = !(volume > 0f);
            introPlayer.volume = volume;
        }
    }

    public bool IsBackgroundPlaying()
    {
        return backgroundPlayer.isPlaying;
    }

    public bool IsBackgroundEnabled()
    {
        return _isBackgroundEnabled;
    }

    public void SetBackgroundEnabled(bool enabled)
    {
        // Only gates later play calls; music that is already playing keeps playing.
        _isBackgroundEnabled = enabled;
        PlayerPrefs.SetInt(AppConstants.KeySoundBackground, enabled ? 1 : 0);
    }

    public bool IsActionEnabled()
    {
        return _isActionEnabled;
    }

    public void SetActionEnabled(bool enabled)
    {
        _isActionEnabled = enabled;
        PlayerPrefs.SetInt(AppConstants.KeySoundAction, enabled ? 1 : 0);
    }

    public void TurnVolumeMusicChannel(int index, bool on)
    {
        if (_audioChanels.TryGetValue(index, out var audioSource))
        {
            if (audioSource)
            {
                audioSource.mute = !on;
            }
        }
    }

    public void SetVolumeMusicChannel(int index, float volume = 1)
    {
        if (_audioChanels.TryGetValue(index, out var audioSource))
        {
            // A muted channel keeps its old volume here. It is unmuted and set to 1 only when
            // PlayMusicChannel is asked to play its current clip again.
            if (audioSource && !audioSource.mute)
            {
                audioSource.volume = volume;
            }
        }
    }

    public void SetVolumeMusicChannels(List<int> indexes, float volume = 1)
    {
        foreach (var index in indexes)
        {
            SetVolumeMusicChannel(index, volume);
        }
    }

    public void StopAllMusicChannels()
    {
        foreach (var kvp in _audioChanels)
        {
            AudioSource audioSource = kvp.Value;
            audioSource.Stop();
        }
    }

    public void DestroyAllMusicChannels()
    {
        foreach (var kvp in _audioChanels)
        {
            AudioSource audioSource = kvp.Value;
            audioSource.Stop();
            Destroy(audioSource.gameObject);
        }
        _audioChanels.Clear();
    }

    public void PlayMusicChannel(AudioClip audioClip, int index = 0)
    {
        if (_audioChanels.TryGetValue(index, out var audioSource))
        {
            if (audioSource.isPlaying)
            {
                // If the channel is already playing this clip, it is brought back to full volume
                // and unmuted without restarting.
                if (audioSource.clip == audioClip)
                {
                    audioSource.volume = 1;
                    audioSource.mute = false;
                    return;
                }
            }
        }
        else
        {
            // The first use of an index creates the channel as a child of this object, so
            // DestroyAllMusicChannels can destroy it later.
            GameObject channelObject = new GameObject();
            audioSource = channelObject.AddComponent<AudioSource>();
            channelObject.transform.parent = gameObject.transform;
            _audioChanels.Add(index, audioSource);
        }

        // Every other case restarts from time 0 with the given clip, playing it once.
        audioSource.Pause();
        audioSource.clip = audioClip;
        audioSource.loop = false;
        audioSource.time = 0;
        audioSource.Play();
    }

    public void StopMusicChannel(int index = 0)
    {
        if (_audioChanels.TryGetValue(index, out var audioSource))
        {
            if (audioSource)
            {
                audioSource.Stop();
            }
        }
    }

    public void ResumeBackgroundMusic()
    {
        if (backgroundPlayer.isPlaying) return;
        // Play resumes a paused clip from its paused position. The watcher is restarted only when
        // PauseBackgroundSound stopped one, so this never adds a second watcher.
        backgroundPlayer.Play();
        if (!_isCountinueBgSound) return;
        _isCountinueBgSound = false;
        StartWaitForBackgroundEnd();
    }
}
