/*
 * Sets a resolution that is always 1080 pixels high, with a width that follows a chosen aspect
 * ratio stored with ES3 under one key. When nothing is saved, iPhone and Android players default
 * to 16:9 and others to Default_1920x1080.
 */
using UnityEngine;

public class DisplayManager : Singleton<DisplayManager>
{
    public enum ResolutionScale
    {
        Default_1920x1080,
        Ratio_4_3,
        Ratio_3_2,
        Ratio_16_10,
        Ratio_16_9,
    }

    public int GetResolutionScale() {
        int scale;
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
            scale = ES3.Load(AppConstants.KeySceenScaleResolution, (int)ResolutionScale.Ratio_16_9);
        } else {
            scale = ES3.Load(AppConstants.KeySceenScaleResolution, (int)ResolutionScale.Default_1920x1080);
        }
        return scale;
    }
    public void SetScreenScale(int scale) {
        int height = 1080;
        int width = 1920;
        var fullScreen = FullScreenMode.FullScreenWindow;
        // The width is 1080 times the ratio, rounded up: 16:10 gives 1728, 3:2 gives 1620, 4:3
        // gives 1440, and 16:9 gives 1920. That last one is the same as Default_1920x1080 and any
        // unlisted value.
        switch (scale)
        {
            case (int) ResolutionScale.Ratio_16_10:
                width = Mathf.CeilToInt(height * 16f / 10f);
                break;
            case (int) ResolutionScale.Ratio_16_9:
                width = Mathf.CeilToInt(height * 16f / 9f);
                break;
            case (int) ResolutionScale.Ratio_3_2:
                width = Mathf.CeilToInt(height * 3f / 2f);
                break;
            case (int) ResolutionScale.Ratio_4_3:
                width = Mathf.CeilToInt(height * 4f / 3f);
                break;
        }
        Screen.SetResolution(width, height, fullScreen);
        // Saving after applying makes the next LoadScreenScale reapply this choice.
        ES3.Save<int>(AppConstants.KeySceenScaleResolution, scale);
    }

    public void LoadScreenScale() {
        Debug.Log($"Resolution: {(ResolutionScale)GetResolutionScale()}");
        SetScreenScale(GetResolutionScale());
    }
}
