// Off-centre perspective through a fixed view rectangle (the scene's screen plane at z = screenCenter.z),
// so the scene stays framed while the eye moves.
public class OffAxisProjection : UnityEngine.MonoBehaviour
{
    public UnityEngine.Vector3 screenCenter = new UnityEngine.Vector3(0f, 3f, 0f);
    public float screenWidth = 32f;
    public float screenHeight = 18f;

    public UnityEngine.Matrix4x4 GetCameraProjectionMatrix(UnityEngine.Vector3 cameraPosition)
    {
        float near = this.camera.nearClipPlane;
        float far = this.camera.farClipPlane;
        float distance = this.screenCenter.z - cameraPosition.z;
        float scale = near / distance;

        float left = (this.screenCenter.x - this.screenWidth / 2f - cameraPosition.x) * scale;
        float right = (this.screenCenter.x + this.screenWidth / 2f - cameraPosition.x) * scale;
        float bottom = (this.screenCenter.y - this.screenHeight / 2f - cameraPosition.y) * scale;
        float top = (this.screenCenter.y + this.screenHeight / 2f - cameraPosition.y) * scale;

        return UnityEngine.Matrix4x4.Frustum(left, right, bottom, top, near, far);
    }
}
