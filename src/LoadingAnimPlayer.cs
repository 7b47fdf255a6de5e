/*
 * Places every Image on this object and its children evenly on a circle of radius 50. Each one
 * fades out and back forever, starting a fraction of the period later than the one before.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LoadingAnimPlayer : MonoBehaviour
{
    private const float DURATION = 1.0f;

    void Start()
    {
        Image[] images = GetComponentsInChildren<Image>();

        for (int i = 0; i < images.Length; i++)
        {
            // Negative angles go clockwise from the right: with 8 images, image 2 sits at (0, -50)
            // and starts fading 0.25 s after image 0.
            float radian = -2 * Mathf.PI * i / images.Length;
            images[i].rectTransform.anchoredPosition
                = new Vector2(Mathf.Cos(radian), Mathf.Sin(radian)) * 50;

            images[i].DOFade(0f, DURATION).SetLoops(-1, LoopType.Yoyo).SetDelay(DURATION * i / images.Length);
        }
    }
}
