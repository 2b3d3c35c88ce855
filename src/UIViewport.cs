using UnityEngine;

/// <summary>
/// Restricts this camera's rendering to the screen rectangle spanned by two corner transforms, as seen by the source camera.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	/// <summary>
	/// Camera used to project the corner transforms onto the screen.
	/// </summary>

	public Camera sourceCamera;

	/// <summary>
	/// Corners of the area the camera should render into.
	/// </summary>

	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	/// <summary>
	/// Reads the camera once; the source camera falls back to the main camera when none is
	/// assigned.
	/// </summary>
	void Start ()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	/// <summary>
	/// Fit the camera's rect and orthographic size to the screen rectangle of the corners.
	/// The camera is disabled while the top-left corner is inactive.
	/// </summary>

	void LateUpdate ()
	{
		if ( topLeft != null && bottomRight != null )
		{

			if ( topLeft.gameObject.activeInHierarchy )
			{
				Vector3 v_screenTopLeft = sourceCamera.WorldToScreenPoint(topLeft.position);
				Vector3 v_screenBottomRight = sourceCamera.WorldToScreenPoint(bottomRight.position);

				// Screen y grows upward, so the bottom-right corner gives the rect's y origin.
				// Example: on a 1000x800 screen, corners at (100,600) and (500,200) give the
				// normalized rect (0.1, 0.25, 0.4, 0.5).
				Rect targetRect = new Rect(v_screenTopLeft.x / Screen.width, v_screenBottomRight.y / Screen.height, (v_screenBottomRight.x - v_screenTopLeft.x) / Screen.width, (v_screenTopLeft.y - v_screenBottomRight.y) / Screen.height);
				// Scales the orthographic size to the rect's height, so a rect half the screen
				// tall with fullSize 1 gives size 0.5.
				float targetheightsize = fullSize * targetRect.height;

				// Assigns only on change, since this runs every frame, including in edit mode.
				if(targetRect != mCam.rect )
					mCam.rect = targetRect;

				if(mCam.orthographicSize != targetheightsize)
					mCam.orthographicSize = targetheightsize;

                mCam.enabled = true;
            }
            else
            {
                mCam.enabled = false;
            }
        }
	}
}
