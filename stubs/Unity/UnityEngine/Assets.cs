// Stand-in for Unity's asset types (Sprite, Font, AudioClip, TextAsset, animator controllers): blank placeholders.
namespace UnityEngine
{
    /// <summary>Blank sprite: 100x100 pixels, pivot at the centre, 100 pixels per unit.</summary>
    public class Sprite : Object
    {
        public Rect rect = new Rect(0, 0, 100, 100);
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot = new Vector2(50, 50);
        public float pixelsPerUnit = 100f;
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }
    }

    public class Font : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>Clip events of this controller's states where its clips differ from EngineHost.ClipEvents (the host sets them on a prefab's own controller).</summary>
        public System.Collections.Generic.Dictionary<string, string[]> clipEvents = new System.Collections.Generic.Dictionary<string, string[]>();
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }
}
