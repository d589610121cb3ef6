/*
 * Caches the Canvas. At Start it measures one world unit in screen pixels with the main camera and
 * scales that to the parent CanvasScaler's reference resolution, e.g. 100 pixels on a 1080-wide
 * screen with a 720 reference gives about 66.7 canvas units.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICanvas : SceneSingleton<UICanvas> {
    public Vector3 worldToScreen;
    public Vector2 worldToCanvas;
    public Vector2 canvasToWorld;

    public Canvas canvas;

    void Awake() {
        this.canvas = this.transform.GetComponent<Canvas>();
    }

    void Start() {
        var canvasScaler = GetComponentInParent<CanvasScaler>();
        this.worldToScreen = Camera.main.WorldToScreenPoint(Vector3.one) - Camera.main.WorldToScreenPoint(Vector3.zero);
        this.worldToCanvas = new Vector2(this.worldToScreen.x * canvasScaler.referenceResolution.x / Screen.width, this.worldToScreen.y * canvasScaler.referenceResolution.y / Screen.height);
    }
}
