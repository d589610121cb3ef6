// Stands in for the Anima2D plug-in's SpriteMeshInstance (a plain component that keeps
// its mesh, tint and sorting order) and SpriteMesh (the asset, with its sprite).
using UnityEngine;

namespace Anima2D
{
    public class SpriteMeshInstance : MonoBehaviour
    {
        public SpriteMesh spriteMesh;
        public Color color = Color.white;
        public int sortingOrder;
    }

    public class SpriteMesh : Object
    {
        public Sprite sprite;
    }
}
