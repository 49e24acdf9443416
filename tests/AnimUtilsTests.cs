/*
 * Drives the animation helpers with Time.timeScale at zero, so their delays, tweens and fades can
 * only advance on real time. The test then checks the end state of each one: a delayed callback, a
 * falling value tween, a window shown and closed with a dark backdrop, a squash that settles back,
 * a hide-and-show swap, and screen fades.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 20: the tween and window helpers, timed in real time.</summary>
public class AnimUtilsTests
{
    [Fact]
    public void TweensRunInRealTimeAndEndOnTheirLastValue()
    {
        World.Start();
        // With scaled time frozen, a helper that waited on scaled time would stall, and the
        // asserts below would fail.
        Time.timeScale = 0;
        SFAnimUtils utils = SFAnimUtils.GetInstance();
        var values = new List<float>();
        utils.StartCoroutine(SFAnimUtils.Interpolate(0.5f, values.Add, true));
        float overshoot = 0;
        utils.StartCoroutine(SFAnimUtils.Overshoot(0.02f, x => overshoot = x));
        bool delayed = false;
        utils.ExecuteDelayed(() => delayed = true, 0.3f);
        World.Run(0.25f);
        Assert.False(delayed);
        // 0.25 plus 0.35 is 0.6 seconds in all, which passes the 0.3 second delay that had not yet
        // run above.
        World.Run(0.35f);
        Assert.True(delayed);
        // The recorded values fall: the first is larger than the middle one, and the last is
        // exactly 0.
        Assert.Equal(0, values[values.Count - 1]);
        Assert.True(values[0] > values[values.Count / 2]);

        Transform parent = new GameObject("Canvas").transform;
        Transform window = new GameObject("Window").transform;
        window.SetParent(parent);
        window.gameObject.SetActive(false);
        utils.StartCoroutine(SFAnimUtils.ShowWindow(window, true));
        World.Run(0.3f);
        Assert.Equal(1, window.localScale.x, 3);
        // The backdrop named black is put first among the parent's children at alpha 0.7, and the
        // CloseWindow call below removes it again.
        Assert.Equal(0, parent.Find("black").GetSiblingIndex());
        Assert.Equal(0.7f, parent.Find("black").GetComponent<Image>().color.a, 3);

        utils.StartCoroutine(SFAnimUtils.CloseWindow(window, 1, true));
        World.Run(0.3f);
        Assert.False(window.gameObject.activeSelf);
        Assert.Null(parent.Find("black"));

        window.localScale = Vector3.one;
        utils.StartCoroutine(utils.SquishSquash(window, 0.3f, 1));
        // After 0.28 seconds y is still stretched past 1.2; a further second lets it settle back
        // to exactly 1.
        World.Run(0.28f);
        Assert.True(window.localScale.y > 1.2f);
        World.Run(1);
        Assert.Equal(1, window.localScale.y, 3);

        Transform other = new GameObject("Other").transform;
        utils.StartCoroutine(utils.HideAndShow(other, window));
        World.Run(0.5f);
        Assert.False(other.gameObject.activeSelf);
        Assert.True(window.gameObject.activeSelf);
        Assert.Equal(1, window.localScale.x, 3);

        RawImage fader = new GameObject("Fader").AddComponent<RawImage>();
        bool faded = false;
        utils.StartCoroutine(utils.FadeScreen(fader, () => faded = true, 0.2f));
        World.Run(0.5f);
        Assert.True(faded);
        Assert.False(fader.gameObject.activeSelf);
        utils.StartCoroutine(utils.FadeScreenInOut(fader, false, null, 0.2f));
        World.Run(0.3f);
        Assert.Equal(0.5f, fader.transform.localScale.x, 3);
        Assert.InRange(overshoot, 0.5f, 2);
    }
}
