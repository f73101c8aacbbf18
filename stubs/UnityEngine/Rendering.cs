// Stand-in for the 3D engine's renderers, effects, camera, animation and sound (not a rebuild): each holds
// the state the game sets on it and draws or plays nothing, but for sounds, which print the clip's name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture2D : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        public Material(string name = "Material")
        {
            this.name = name;
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture2D>(source.textures);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Color GetColor(string property) { return colors.TryGetValue(property, out Color c) ? c : Color.white; }
        public void SetColor(string property, Color c) { colors[property] = c; }
        public void SetTexture(string property, Texture2D texture) { textures[property] = texture; }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] bool ownCopies;

        /// <summary>The renderer's own copies of its materials, made at the first read.</summary>
        public Material[] materials
        {
            get
            {
                if (!ownCopies)
                {
                    // Copies keep the source's name here, while Unity adds " (Instance)" to the
                    // name of each copy.
                    sharedMaterials = Array.ConvertAll(sharedMaterials, m => new Material(m));
                    ownCopies = true;
                }
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                ownCopies = false;
            }
        }

        public Material material { get { return materials[0]; } set { materials = new[] { value }; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class Camera : Behaviour
    {
    }

    public class RectTransform : Transform
    {
    }

    public class Animation : Behaviour
    {
        public bool isPlaying;

        /// <summary>
        /// Always returns true, unlike Unity, which returns false when there is no clip to play.
        /// </summary>
        public bool Play() { return isPlaying = true; }
        public void Stop() { isPlaying = false; }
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
        /// <summary>The speaker's stand-in: prints the clip's name.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("[sound] " + clip.name);
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public Color startColor = Color.white;
        public float startSpeed = 5;
        MinMaxCurve gravityModifier, rateOverTime = new MinMaxCurve(10);
        float radius = 1;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct Burst
        {
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve gravityModifier { get { return system.gravityModifier; } set { system.gravityModifier = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve rateOverTime { get { return system.rateOverTime; } set { system.rateOverTime = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public float radius { get { return system.radius; } set { system.radius = value; } }
        }
    }
}
