/*
 * Letterboxes or pillarboxes the camera to a chosen aspect ratio and paints the bars black. Start
 * reads the saved scale setting through UpdateScale, which picks the ratio or turns scaling off.
 * Update then reapplies RescaleCamera every frame so that window size changes are followed.
 * ClearBackground runs before each camera renders while the component is enabled.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class FixCameraRatioUtil : MonoBehaviour
{
  // FIRST TARGET RATIO
  public bool enable = true;
  /// <summary>
  /// Target width:height. It starts at 3:2 from the constants below, and UpdateScale replaces it
  /// for each ratio setting.
  /// </summary>
  public Vector2 cameraRatio = new Vector2(WIDTH_RATIO, HEIGHT_RATIO);
  public GameObject mCanvas;

  const int WIDTH_RATIO = 3;
  const int HEIGHT_RATIO = 2;

  // USE THIS FUNCTION TO INITIALIZE THE RATIO BASED OFF THE CURRENT RATIO
  void RescaleCamera()
  {
    if (!enable)
    {
      return;
    }

    float targetRatio = (cameraRatio.x / cameraRatio.y);
    // Screen aspect divided by target aspect. A 1024x768 screen with a 16:9 target gives 0.75, so
    // the viewport keeps full width, 0.75 height and a 0.125 offset top and bottom. 1920x1080 with
    // 3:2 gives about 1.185, so the viewport is about 0.844 wide and offset 0.078 from each side.
    float screenRatio = (float)Screen.width / Screen.height / targetRatio;
    var camera = GetComponent<Camera>();
    if (screenRatio < 1)
    {
      Rect rect = camera.rect;
      rect.width = 1;
      rect.height = screenRatio;
      rect.x = 0;
      rect.y = (1 - screenRatio) / 2;
      camera.rect = rect;

      if (mCanvas != null)
      {
        // Only letterboxing changes the canvas scaler: the reference height grows as the viewport
        // shrinks, giving 1000 / 0.75 ≈ 1333 in the example above.
        mCanvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1500, 1000 / screenRatio);
      }
    }
    else
    {
      float scaleWidth = 1 / screenRatio;
      Rect rect = camera.rect;
      rect.width = scaleWidth;
      rect.height = 1;
      rect.x = (1 - scaleWidth) / 2;
      rect.y = 0;
      camera.rect = rect;
    }
  }


  private void OnEnable()
  {
    RenderPipelineManager.beginCameraRendering += ClearBackground;
  }

  private void OnDisable()
  {
    RenderPipelineManager.beginCameraRendering -= ClearBackground;
  }

  void ClearBackground(ScriptableRenderContext ctx, Camera cam)
  {
    if (Application.isEditor)
    {
      return;
    }

    // Widening Camera.main's viewport to the full screen lets GL.Clear blacken the bar areas, and
    // the old rect is restored right after.
    Rect originalRect = Camera.main.rect;
    Rect newRect = new Rect(0f, 0f, 1f, 1f);
    Camera.main.rect = newRect;
    GL.Clear(true, true, Color.black);
    Camera.main.rect = originalRect;
  }

  public void UpdateScale()
  {
    int settingSavedScale = 0;
    DisplayManager.ResolutionScale savedScale;

    if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
    {
      settingSavedScale = ES3.Load<int>(AppConstants.KeySceenScaleResolution, (int)DisplayManager.ResolutionScale.Ratio_16_9);
    }
    else
    {
      settingSavedScale = ES3.Load<int>(AppConstants.KeySceenScaleResolution, (int)DisplayManager.ResolutionScale.Default_1920x1080);
    }

    savedScale = (DisplayManager.ResolutionScale)settingSavedScale;
    enable = true;
    // A saved value outside these cases keeps the current ratio, with scaling enabled.
    switch (savedScale)
    {
      case DisplayManager.ResolutionScale.Default_1920x1080:
        enable = false;
        GetComponent<Camera>().rect = new Rect(0f, 0f, 1f, 1f);
        break;
      case DisplayManager.ResolutionScale.Ratio_4_3:
        cameraRatio = new Vector2(4, 3);
        break;
      case DisplayManager.ResolutionScale.Ratio_3_2:
        cameraRatio = new Vector2(3, 2);
        break;
      case DisplayManager.ResolutionScale.Ratio_16_10:
        cameraRatio = new Vector2(16, 10);
        break;
      case DisplayManager.ResolutionScale.Ratio_16_9:
        cameraRatio = new Vector2(16, 9);
        break;
    }

    RescaleCamera();
  }

  void Start()
  {
    UpdateScale();
  }

  void Update()
  {
    RescaleCamera();
  }
}
