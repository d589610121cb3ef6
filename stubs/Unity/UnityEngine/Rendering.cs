// Stand-in for Unity's renderers (Renderer, SpriteRenderer, ParticleSystem, ParticleSystemRenderer): plain data holders.

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystemRenderer : Renderer
    {
        public int sortingLayerID { get; set; }
    }

    /// <summary>No particles: once played it is alive for duration seconds, or until stopped when it loops.</summary>
    public class ParticleSystem : Component
    {
        bool playing;
        float startTime;
        MinMaxGradient mainStartColor = new MinMaxGradient(Color.white);
        const float duration = 1f;
        public bool loop { get; set; }
        public float startSize { get; set; } = 1f;
        public Color startColor { get { return mainStartColor.colorMax; } set { mainStartColor = new MinMaxGradient(value); } }
        public MainModule main { get { return new MainModule(this); } }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            if (restart || !playing) startTime = Time.time - t;
            playing = true;
            if (withChildren) ForChildren(c => c.Simulate(t, false, restart));
        }
        public void Play() { if (!playing) startTime = Time.time; playing = true; ForChildren(c => c.Play()); }
        public void Stop() { playing = false; ForChildren(c => c.Stop()); }
        /// <summary>There are no particles to clear.</summary>
        public void Clear() { }
        public bool IsAlive(bool withChildren)
        {
            bool alive = playing && (loop || Time.time - startTime < duration);
            if (withChildren) ForChildren(c => alive |= c.IsAlive(false));
            return alive;
        }
        void ForChildren(System.Action<ParticleSystem> action)
        {
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>()) if (child != this) action(child);
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get { return system.mainStartColor; } set { system.mainStartColor = value; } }
        }

        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public MinMaxGradient(Color color) { colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }
        }
    }
}
