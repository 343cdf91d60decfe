// Stand-in for Unity's assets and silent devices: textures, sprites, materials, clips, renderers, particles,
// animators, audio and lights keep their state and draw or play nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    /// <summary>
    /// Every sprite reports a fixed 64 by 64 rect here, unlike Unity, where rect is the sprite's
    /// area in its texture.
    /// </summary>
    public class Sprite : Object { public Rect rect => new Rect(0, 0, 64, 64); }
    public class AudioClip : Object { }
    public class RuntimeAnimatorController : Object { }
    public class TextAsset : Object
    {
        public string text = "";
        public override string ToString() => text;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Material() { name = "Default-Material"; }
        public Material(Material m) { name = m.name; color = m.color; foreach (var kv in m.textures) textures[kv.Key] = kv.Value; }
        public void SetTexture(string prop, Texture t) => textures[prop] = t;
    }

    // .material gives this renderer its own copy of the shared material on first use, as Unity does
    public class Renderer : Component
    {
        Material[] shared = { new Material() };
        bool own;
        public bool enabled = true, receiveShadows = true;
        public Material sharedMaterial { get => shared[0]; set => shared = new[] { value }; }
        public Material material { get => materials[0]; set { shared = new[] { value }; own = true; } }
        public Material[] materials
        {
            get { if (!own) { shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray(); own = true; } return shared; }
            set { shared = value; own = true; }
        }
        internal override void OnCloned() => own = false;
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public sealed class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }

    public sealed class ParticleSystem : Component
    {
        public bool loop = true;
        public void Play() { }
    }

    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        internal HashSet<string> triggers = new HashSet<string>();
        public void SetTrigger(string n) => triggers.Add(n);
        public void ResetTrigger(string n) => triggers.Remove(n);
        internal override void OnCloned() => triggers = new HashSet<string>();
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        /// <summary>
        /// Replaces clip and leaves isPlaying unchanged, whereas Unity plays the clip once and
        /// keeps clip as it was.
        /// </summary>
        public void PlayOneShot(AudioClip c) => clip = c;
        public void Pause() => isPlaying = false;
    }

    public enum LightShadows { None, Hard, Soft }
    public sealed class Light : Behaviour { public LightShadows shadows; }
}
