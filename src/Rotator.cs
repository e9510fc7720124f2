/*
 * Spins the object endlessly around Z at constant speed, one full turn every duration seconds. It
 * falls back to 1 s when duration is zero or negative, and the angle decreases when isClockwise is
 * set.
 */
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public float duration;
    public bool isClockwise;

    private void Start()
    {
        if (this.duration <= 0.0)
            this.duration = 1f;
        float z = this.transform.eulerAngles.z;
        if (this.transform.IsDestroyed())
            return;
        this.transform.DORotate(new Vector3(0.0f, 0.0f, this.isClockwise ? z - 360f : z + 360f), this.duration, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1);
    }
}
