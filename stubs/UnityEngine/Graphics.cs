// Stand-in for the Unity engine: sprites, renderers, materials, particles, animation and audio.
// Nothing is drawn or heard; each keeps the state that the scripts set and the host shows.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Sprites come from a public constructor here, unlike Unity, which makes them with
    /// Sprite.Create.
    /// </summary>
    public class Sprite : Object
    {
        public Bounds bounds;

        public Sprite(string name, float width, float height)
        {
            this.name = name;
            bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(width, height, 0));
        }
    }

    public class Material : Object
    {
        public Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(string name)
        {
            this.name = name;
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public void SetColor(string propertyName, Color value)
        {
            colors[propertyName] = value;
        }
    }

    public class Renderer : Component
    {
        bool ownMaterial;

        public Material sharedMaterial;
        public int sortingOrder;

        /// <summary>
        /// Reading it gives the renderer its own copy of the shared material.
        /// </summary>
        public Material material
        {
            get {
                if (!ownMaterial && sharedMaterial != null) {
                    sharedMaterial = new Material(sharedMaterial);
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
            set {
                sharedMaterial = value;
                ownMaterial = false;
            }
        }

        internal override Component CopyTo(GameObject g)
        {
            Renderer r = (Renderer)base.CopyTo(g);
            r.ownMaterial = false;
            return r;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>
        /// The sprite's size times the scale, around the position.
        /// </summary>
        public Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.Scale(sprite.bounds.size, transform.lossyScale)); }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        public int particleCount;

        public void Emit(int count)
        {
            // Particles only add to the count and never expire, unlike Unity, where particleCount
            // falls as they die.
            particleCount += count;
        }

        public void Clear()
        {
            particleCount = 0;
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// The triggers set so far, in order.
        /// </summary>
        public List<string> triggers = new List<string>();

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Behaviour
    {
        bool paused;

        public AudioClip clip;
        public float volume = 1;
        public bool mute;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // No clip ends here, so playing lasts until Pause or Stop, unlike Unity with a clip
            // that does not loop.
            isPlaying = true;
            paused = false;
        }

        public void Pause()
        {
            paused = isPlaying;
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying |= paused;
            paused = false;
        }

        public void Stop()
        {
            isPlaying = paused = false;
        }
    }
}
