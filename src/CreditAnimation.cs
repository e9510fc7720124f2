/*
 * On every enable, fades the material in over one second: distortion goes from 2 to 0 while alpha
 * goes from 0 to 1.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CreditAnimation : MonoBehaviour
{
    public Material mat;

    private void OnEnable()
    {
        // Killing by id first stops a sequence left from an earlier enable from fighting this one.
        DOTween.Kill("Credit");
        var s = DOTween.Sequence();
        s.SetId("Credit");
        s.Append(DOTween.To(() => mat.GetFloat("_DistortAmount"), x => mat.SetFloat("_DistortAmount", x), 0, 1)
            .From(2, true));
        s.Join(DOTween.To(() => mat.GetFloat("_Alpha"), x => mat.SetFloat("_Alpha", x), 1, 1).From(0, true));
    }
}
