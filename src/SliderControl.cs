/// <summary>
/// Raised when a slider drag begins.
/// </summary>
public delegate void BeginSliderDragEventHandler();
/// <summary>
/// Raised when a slider drag ends, with the final value.
/// </summary>
public delegate void EndSliderDragEventHandler(float val);
