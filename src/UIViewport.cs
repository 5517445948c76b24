/*
 * Fits this camera's viewport to the on-screen rectangle between two world-space corner transforms
 * as seen by sourceCamera, and scales its orthographic size with that rectangle's height.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Viewport Camera")]
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;
	private Camera mCam;
	
	private void Start()
	{
		this.mCam = base.camera;
		if (this.sourceCamera == null)
		{
			this.sourceCamera = Camera.main;
		}
	}
	
	private void LateUpdate()
	{
		if (this.topLeft != null && this.bottomRight != null)
		{
			Vector3 topLeftOnScreen = this.sourceCamera.WorldToScreenPoint(this.topLeft.position);
			Vector3 bottomRightOnScreen = this.sourceCamera.WorldToScreenPoint(this.bottomRight.position);
			// Screen y grows upward, so the bottom corner gives the rect's y. If the corners span
			// half the screen height, height is 0.5 and a fullSize of 1 gives an orthographicSize
			// of 0.5.
			Rect rect = new Rect(topLeftOnScreen.x / Screen.width, bottomRightOnScreen.y / Screen.height, (bottomRightOnScreen.x - topLeftOnScreen.x) / Screen.width, (topLeftOnScreen.y - bottomRightOnScreen.y) / Screen.height);
			float orthographicSize = this.fullSize * rect.height;
			// Values are written only when they change.
			if (rect != this.mCam.rect)
			{
				this.mCam.rect = rect;
			}
			if (this.mCam.orthographicSize != orthographicSize)
			{
				this.mCam.orthographicSize = orthographicSize;
			}
		}
	}
}
