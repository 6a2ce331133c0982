// Slides its object by offset: in (forward) and back to where it stood (reverse).
public class TweenOffset : UITweener
{
    public UnityEngine.Vector3 offset = new UnityEngine.Vector3(0f, 400f, 0f);
    UnityEngine.Vector3 origin;
    bool hasOrigin;

    protected override void OnUpdate(float factor)
    {
        if (!this.hasOrigin)
        {
            this.origin = this.transform.localPosition;
            this.hasOrigin = true;
        }
        this.transform.localPosition = this.origin + this.offset * factor;
    }
}
