// Stand-in for the NGUI widget library (not NGUI's code): UIWidget, UILabel, UISprite, UIButton,
// NGUITools, UITweener and TweenAlpha, with the members this app calls and nothing drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public int width;
    public float alpha = 1f;
}

public class UILabel : UIWidget
{
    public string text;
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UIButton : MonoBehaviour
{
    public bool isEnabled = true;
}

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
        {
            go.SetActive(state);
        }
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeSelf;
    }
}

// Runs tweenFactor from 0 to 1 (forward) or back to 0 (reverse) over duration seconds while enabled.
public abstract class UITweener : MonoBehaviour
{
    public float duration = 0.5f;
    public float tweenFactor;
    public AnimationOrTween.Direction direction = AnimationOrTween.Direction.Reverse;

    protected UITweener()
    {
        this.enabled = false;
    }

    public void Play(bool forward)
    {
        this.direction = forward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse;
        this.enabled = true;
    }

    public void Toggle()
    {
        this.Play(this.direction != AnimationOrTween.Direction.Forward);
    }

    /// <summary>
    /// Real NGUI tweeners also apply an animation curve, a start delay and loop or ping-pong
    /// styles; this one moves tweenFactor linearly and stops at the end.
    /// </summary>
    void Update()
    {
        float step = this.duration > 0f ? Time.deltaTime / this.duration : 1f;
        this.tweenFactor = Mathf.Clamp01(this.tweenFactor + (int)this.direction * step);
        this.OnUpdate(this.tweenFactor);
        if (this.tweenFactor == (this.direction == AnimationOrTween.Direction.Forward ? 1f : 0f))
        {
            this.enabled = false;
        }
    }

    protected abstract void OnUpdate(float factor);
}

// Fades the widget on its object between from and to.
public class TweenAlpha : UITweener
{
    public float from = 0f;
    public float to = 1f;
    float ownAlpha = 1f;

    public TweenAlpha()
    {
        this.tweenFactor = 1f;
        this.direction = AnimationOrTween.Direction.Forward;
    }

    public float alpha
    {
        get
        {
            UIWidget widget = this.GetComponent<UIWidget>();
            return widget != null ? widget.alpha : this.ownAlpha;
        }
        set
        {
            UIWidget widget = this.GetComponent<UIWidget>();
            if (widget != null) widget.alpha = value;
            this.ownAlpha = value;
        }
    }

    protected override void OnUpdate(float factor)
    {
        this.alpha = this.from + (this.to - this.from) * factor;
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = go.GetComponent<TweenAlpha>() ?? go.AddComponent<TweenAlpha>();
        tween.from = tween.alpha;
        tween.to = alpha;
        tween.duration = duration;
        tween.tweenFactor = 0f;
        tween.Play(true);
        return tween;
    }
}
