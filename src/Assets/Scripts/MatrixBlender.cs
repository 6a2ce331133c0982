// Moves the camera's projection and world-to-camera matrices to a target matrix over time.
public class MatrixBlender : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// One running interpolation: the matrix at startTime, the target, and the seconds to reach it;
    /// a null Blend field means nothing is blending.
    /// </summary>
    class Blend
    {
        public UnityEngine.Matrix4x4 from;
        public UnityEngine.Matrix4x4 to;
        public float startTime;
        public float duration;
    }

    Blend projectionBlend;
    Blend worldToCameraBlend;

    public void BlendToMatrix(UnityEngine.Matrix4x4 targetMatrix, float duration)
    {
        // Starts from the camera's current matrix, so a call made mid-blend carries on from the
        // value Update last wrote rather than jumping back.
        this.projectionBlend = this.StartBlend(this.camera.projectionMatrix, targetMatrix, duration);
    }

    public void BlendToWorldToCameraMatrix(UnityEngine.Matrix4x4 targetMatrix, float duration)
    {
        this.worldToCameraBlend = this.StartBlend(this.camera.worldToCameraMatrix, targetMatrix, duration);
    }

    Blend StartBlend(UnityEngine.Matrix4x4 from, UnityEngine.Matrix4x4 to, float duration)
    {
        Blend blend = new Blend();
        blend.from = from;
        blend.to = to;
        blend.startTime = UnityEngine.Time.time;
        blend.duration = duration;
        return blend;
    }

    void Update()
    {
        if (this.projectionBlend != null)
        {
            this.camera.projectionMatrix = this.Step(ref this.projectionBlend);
        }
        if (this.worldToCameraBlend != null)
        {
            this.camera.worldToCameraMatrix = this.Step(ref this.worldToCameraBlend);
        }
    }

    // The matrix for the current time; the blend ends once its duration has passed.
    UnityEngine.Matrix4x4 Step(ref Blend blend)
    {
        // t is the elapsed share of the duration: with startTime 2, duration 0.5 and time 2.25, t
        // is 0.5 and every element sits halfway; a zero or negative duration jumps straight to the
        // target.
        float t = (blend.duration > 0f) ? (UnityEngine.Time.time - blend.startTime) / blend.duration : 1f;
        if (t >= 1f)
        {
            UnityEngine.Matrix4x4 end = blend.to;
            // Clearing the caller's field through ref ends the blend, so Update stops writing that
            // matrix and the target stays on the camera.
            blend = null;
            return end;
        }
        UnityEngine.Matrix4x4 result = new UnityEngine.Matrix4x4();
        for (int row = 0; row < 4; row++)
        {
            for (int column = 0; column < 4; column++)
            {
                // Each of the 16 elements moves linearly from its from value to its to value.
                result[row, column] = blend.from[row, column] + (blend.to[row, column] - blend.from[row, column]) * t;
            }
        }
        return result;
    }
}
