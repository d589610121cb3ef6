/*
 * Sets up the world-space UI canvas: it finds three layer containers and switches rendering to
 * camera space. It converts one world unit into screen pixels and into canvas reference units for
 * placing UI over world objects.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldCanvas : SceneSingleton<WorldCanvas>
{
	public Vector3 worldToScreen;
	public Vector2 worldToCanvas;

	public Transform backUI;
	public Transform middleUI;
	public Transform frontUI;

	// Use this for initialization
	void Start()
	{
		backUI = transform.Find ("BackUI");
		middleUI = transform.Find ("MiddleUI");
		frontUI = transform.Find ("FrontUI");

		Canvas canvas = transform.GetComponent<Canvas> ();
		canvas.renderMode = RenderMode.ScreenSpaceCamera;

		CanvasScaler canvasScaler = GetComponentInParent<CanvasScaler> ();
		// Pixels covered by one world unit per axis, measured between the projections of the
		// origin and (1,1,1).
		worldToScreen = Camera.main.WorldToScreenPoint (Vector3.one) - Camera.main.WorldToScreenPoint (Vector3.zero);
		// Rescales pixels into reference units; for example, 100 pixels on a 1080-wide screen with
		// reference width 720 gives about 66.7.
		worldToCanvas = new Vector2 (
			worldToScreen.x * canvasScaler.referenceResolution.x / UnityEngine.Screen.width,
			worldToScreen.y * canvasScaler.referenceResolution.y / UnityEngine.Screen.height
		);
	}

	public void ClearPooled()
	{
		// childCount counts only direct children, but the deactivation below reaches every
		// CreatureUI under middleUI, inactive ones included.
		if ( middleUI.childCount > 30 )
		{
			var creatureUIs = middleUI.GetComponentsInChildren <CreatureUI> (true);
			foreach ( var creatureUI in creatureUIs )
			{
				creatureUI.SetDeactive (true);
			}
		}
	}
}
