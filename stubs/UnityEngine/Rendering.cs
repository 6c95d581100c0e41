// Stand-in for the Unity engine (UnityEngine): not Unity's code; just enough for the game's scripts to run here.
// Placeholders for rendering, art and sound: they hold their values and draw or play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    #region Rendering

    public class Material : Object
    {
        [SerializeField] Vector2 mainTextureScale_ = Vector2.one;
        [SerializeField] Color color_ = Color.white;

        public Material()
        {
        }

        public Material(Material source)
        {
            if (source != null)
            {
                mainTextureScale_ = source.mainTextureScale_;
                color_ = source.color_;
                name = source.name;
            }
        }

        public Vector2 mainTextureScale
        {
            get { return mainTextureScale_; }
            set { mainTextureScale_ = value; }
        }

        public Color color
        {
            get { return color_; }
            set { color_ = value; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] internal bool enabled_ = true;
        [SerializeField] Material material_;
        [SerializeField] int sortingOrder_;
        [SerializeField] string sortingLayerName_ = "Default";
        bool ownsMaterial_;

        public bool enabled
        {
            get { return enabled_; }
            set { enabled_ = value; }
        }

        // The renderer's own instance, copied from the shared material on first use.
        public Material material
        {
            get
            {
                if (!ownsMaterial_)
                {
                    material_ = material_ != null ? new Material(material_) : new Material();
                    ownsMaterial_ = true;
                }
                return material_;
            }
            set
            {
                material_ = value;
                ownsMaterial_ = true;
            }
        }

        public Material sharedMaterial
        {
            get { return material_; }
            set
            {
                material_ = value;
                ownsMaterial_ = false;
            }
        }

        public int sortingOrder
        {
            get { return sortingOrder_; }
            set { sortingOrder_ = value; }
        }

        public string sortingLayerName
        {
            get { return sortingLayerName_; }
            set { sortingLayerName_ = value; }
        }
    }

    public class Sprite : Object
    {
        [SerializeField] Rect rect_;

        Sprite()
        {
        }

        public Rect rect
        {
            get { return rect_; }
        }

        // Engine-side: a blank placeholder sprite.
        public static Sprite Create(string name, float width, float height)
        {
            Sprite s = new Sprite();
            s.name = name;
            s.rect_ = new Rect(0f, 0f, width, height);
            return s;
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite sprite_;
        [SerializeField] Color color_ = Color.white;
        [SerializeField] bool flipX_;
        [SerializeField] bool flipY_;

        public Sprite sprite
        {
            get { return sprite_; }
            set { sprite_ = value; }
        }

        public Color color
        {
            get { return color_; }
            set { color_ = value; }
        }

        public bool flipX
        {
            get { return flipX_; }
            set { flipX_ = value; }
        }

        public bool flipY
        {
            get { return flipY_; }
            set { flipY_ = value; }
        }
    }

    public class TextMesh : Component
    {
        [SerializeField] string text_ = "";
        [SerializeField] Color color_ = Color.white;

        public string text
        {
            get { return text_; }
            set { text_ = value; }
        }

        public Color color
        {
            get { return color_; }
            set { color_ = value; }
        }
    }

    // Always orthographic; ignores its rotation.
    public class Camera : Behaviour
    {
        [SerializeField] float orthographicSize_ = 5f;
        [SerializeField] float depth_;

        public bool orthographic
        {
            get { return true; }
            set { }
        }

        public float orthographicSize
        {
            get { return orthographicSize_; }
            set { orthographicSize_ = value; }
        }

        public float depth
        {
            get { return depth_; }
            set { depth_ = value; }
        }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Behaviour b in Engine.behaviours_)
                {
                    if (b is Camera cam && cam.enabled_ && !cam.destroyed_ && cam.gameObject_ != null && !cam.gameObject_.isPrefab_
                        && cam.gameObject_.activeInHierarchy)
                    {
                        if (cam.gameObject_.tag == "MainCamera")
                        {
                            return cam;
                        }
                        if (first == null)
                        {
                            first = cam;
                        }
                    }
                }
                return first;
            }
        }

        public static Camera current
        {
            get { return main; }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float hw = Screen.width / 2f;
            float hh = Screen.height / 2f;
            return new Vector3(
                (position.x - c.x) / (orthographicSize_ * aspect) * hw + hw,
                (position.y - c.y) / orthographicSize_ * hh + hh,
                position.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float hw = Screen.width / 2f;
            float hh = Screen.height / 2f;
            return new Vector3(
                (position.x - hw) / hw * (orthographicSize_ * aspect) + c.x,
                (position.y - hh) / hh * orthographicSize_ + c.y,
                c.z + position.z);
        }
    }

    #endregion

    #region Animation

    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController()
        {
        }
    }

    public class AnimationClip : Object
    {
        [SerializeField] float length_;

        public AnimationClip()
        {
        }

        // Engine-side: a placeholder clip of that length in seconds.
        public AnimationClip(float length)
        {
            length_ = length;
        }

        public float length
        {
            get { return length_; }
        }
    }

    // Records what it is told to play; animates nothing.
    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController runtimeAnimatorController_;
        [SerializeField] float speed_ = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return runtimeAnimatorController_; }
            set { runtimeAnimatorController_ = value; }
        }

        public float speed
        {
            get { return speed_; }
            set { speed_ = value; }
        }

        // Engine-side: the last state name given to Play.
        public string CurrentState { get; private set; }

        // Engine-side: the parameters set through SetBool/SetTrigger/SetFloat/SetInteger.
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public void Play(string stateName)
        {
            CurrentState = stateName;
        }

        public void Play(string stateName, int layer)
        {
            CurrentState = stateName;
        }

        public void SetBool(string name, bool value) => Parameters[name] = value;
        public void SetFloat(string name, float value) => Parameters[name] = value;
        public void SetInteger(string name, int value) => Parameters[name] = value;
        public void SetTrigger(string name) => Parameters[name] = true;
        public void ResetTrigger(string name) => Parameters.Remove(name);

        public bool GetBool(string name)
        {
            return Parameters.TryGetValue(name, out object v) && v is bool b && b;
        }

        public float GetFloat(string name)
        {
            return Parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        }

        public int GetInteger(string name)
        {
            return Parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        }
    }

    #endregion

    #region Audio

    public class AudioClip : Object
    {
        [SerializeField] int samples_;
        [SerializeField] int frequency_ = 44100;

        AudioClip()
        {
        }

        public int samples
        {
            get { return samples_; }
        }

        public int frequency
        {
            get { return frequency_; }
        }

        public float length
        {
            get { return frequency_ > 0 ? (float)samples_ / frequency_ : 0f; }
        }

        // Engine-side: a silent placeholder clip of that length.
        public static AudioClip Create(string name, float lengthSeconds)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples_ = (int)Math.Round(lengthSeconds * clip.frequency_);
            return clip;
        }
    }

    // Plays for its clip's length in real (unscaled) frame time times pitch; makes no sound.
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip clip_;
        [SerializeField] float volume_ = 1f;
        [SerializeField] float pitch_ = 1f;
        [SerializeField] bool loop_;
        [SerializeField] bool playOnAwake_ = true;
        bool playing_;
        float time_;

        public AudioClip clip
        {
            get { return clip_; }
            set { clip_ = value; }
        }

        public float volume
        {
            get { return volume_; }
            set { volume_ = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return pitch_; }
            set { pitch_ = value; }
        }

        public bool loop
        {
            get { return loop_; }
            set { loop_ = value; }
        }

        public bool playOnAwake
        {
            get { return playOnAwake_; }
            set { playOnAwake_ = value; }
        }

        public bool isPlaying
        {
            get { return playing_; }
        }

        public float time
        {
            get { return time_; }
            set { time_ = clip_ != null ? Mathf.Clamp(value, 0f, clip_.length) : 0f; }
        }

        public int timeSamples
        {
            get { return clip_ != null ? (int)(time_ * clip_.frequency) : 0; }
            set { time = clip_ != null && clip_.frequency > 0 ? (float)value / clip_.frequency : 0f; }
        }

        // Engine-side: the clips given to PlayOneShot.
        public List<AudioClip> OneShots { get; } = new List<AudioClip>();

        public void Play()
        {
            if (clip_ == null)
            {
                return;
            }
            if (playing_)
            {
                time_ = 0f;
            }
            playing_ = true;
        }

        public void Stop()
        {
            playing_ = false;
            time_ = 0f;
        }

        public void Pause()
        {
            playing_ = false;
        }

        public void UnPause()
        {
            if (clip_ != null)
            {
                playing_ = true;
            }
        }

        public void PlayOneShot(AudioClip clip)
        {
            OneShots.Add(clip);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            OneShots.Add(clip);
        }

        internal override void EngineEnable()
        {
            if (playOnAwake_ && clip_ != null)
            {
                Play();
            }
        }

        internal override void EngineDisable()
        {
            Stop();
        }

        internal override void EngineTick(float unscaledDelta)
        {
            if (!playing_ || clip_ == null)
            {
                return;
            }
            float length = clip_.length;
            time_ += unscaledDelta * Math.Abs(pitch_);
            if (time_ >= length - 1e-5f)
            {
                if (loop_ && length > 0f)
                {
                    time_ %= length;
                }
                else
                {
                    playing_ = false;
                    time_ = 0f;
                }
            }
        }
    }

    #endregion

    #region Particles

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3,
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4,
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] colorKeys_ = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] alphaKeys_ = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])colorKeys_.Clone(); }
            set { colorKeys_ = value != null ? (GradientColorKey[])value.Clone() : new GradientColorKey[0]; }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])alphaKeys_.Clone(); }
            set { alphaKeys_ = value != null ? (GradientAlphaKey[])value.Clone() : new GradientAlphaKey[0]; }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    // Module values live in serialised fields of the ParticleSystem; the module structs read and write them.
    public class ParticleSystem : Component
    {
        [SerializeField] float duration_ = 5f;
        [SerializeField] MinMaxCurve startLifetime_ = 5f;
        [SerializeField] MinMaxCurve startSpeed_ = 5f;
        [SerializeField] MinMaxCurve startSize_ = 1f;
        [SerializeField] MinMaxGradient startColor_ = Color.white;
        [SerializeField] bool loop_ = true;
        [SerializeField] float simulationSpeed_ = 1f;
        [SerializeField] MinMaxCurve rateOverTime_ = 10f;
        [SerializeField] bool emissionEnabled_ = true;
        [SerializeField] float shapeRadius_ = 1f;
        [SerializeField] Vector3 shapeScale_ = Vector3.one;
        [SerializeField] bool shapeEnabled_ = true;
        [SerializeField] MinMaxCurve velocityX_;
        [SerializeField] MinMaxCurve velocityY_;
        [SerializeField] MinMaxCurve velocityZ_;
        [SerializeField] bool velocityEnabled_;
        [SerializeField] MinMaxGradient colorOverLifetime_ = new Gradient();
        [SerializeField] bool colorEnabled_;
        bool playing_;
        int particleCount_;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public bool isPlaying
        {
            get { return playing_; }
        }

        public int particleCount
        {
            get { return particleCount_; }
        }

        // Engine-side: every particle emitted through Emit since creation.
        public int EmittedCount { get; private set; }

        public void Emit(int count)
        {
            particleCount_ += count;
            EmittedCount += count;
        }

        public void Play()
        {
            playing_ = true;
        }

        public void Stop()
        {
            playing_ = false;
        }

        public void Clear()
        {
            particleCount_ = 0;
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode mode_;
            [SerializeField] float constantMin_;
            [SerializeField] float constantMax_;

            public MinMaxCurve(float constant)
            {
                mode_ = ParticleSystemCurveMode.Constant;
                constantMin_ = constant;
                constantMax_ = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                mode_ = ParticleSystemCurveMode.TwoConstants;
                constantMin_ = min;
                constantMax_ = max;
            }

            public ParticleSystemCurveMode mode
            {
                get { return mode_; }
                set { mode_ = value; }
            }

            public float constant
            {
                get { return constantMax_; }
                set { constantMax_ = value; }
            }

            public float constantMin
            {
                get { return constantMin_; }
                set { constantMin_ = value; }
            }

            public float constantMax
            {
                get { return constantMax_; }
                set { constantMax_ = value; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] ParticleSystemGradientMode mode_;
            [SerializeField] Gradient gradient_;
            [SerializeField] Color color_;

            public MinMaxGradient(Color color)
            {
                mode_ = ParticleSystemGradientMode.Color;
                gradient_ = null;
                color_ = color;
            }

            public MinMaxGradient(Gradient gradient)
            {
                mode_ = ParticleSystemGradientMode.Gradient;
                gradient_ = gradient;
                color_ = Color.white;
            }

            public ParticleSystemGradientMode mode
            {
                get { return mode_; }
                set { mode_ = value; }
            }

            public Gradient gradient
            {
                get { return gradient_; }
                set { gradient_ = value; }
            }

            public Color color
            {
                get { return color_; }
                set { color_ = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps_;

            internal MainModule(ParticleSystem ps)
            {
                ps_ = ps;
            }

            public float duration { get => ps_.duration_; set => ps_.duration_ = value; }
            public MinMaxCurve startLifetime { get => ps_.startLifetime_; set => ps_.startLifetime_ = value; }
            public MinMaxCurve startSpeed { get => ps_.startSpeed_; set => ps_.startSpeed_ = value; }
            public MinMaxCurve startSize { get => ps_.startSize_; set => ps_.startSize_ = value; }
            public MinMaxGradient startColor { get => ps_.startColor_; set => ps_.startColor_ = value; }
            public bool loop { get => ps_.loop_; set => ps_.loop_ = value; }
            public float simulationSpeed { get => ps_.simulationSpeed_; set => ps_.simulationSpeed_ = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps_;

            internal EmissionModule(ParticleSystem ps)
            {
                ps_ = ps;
            }

            public bool enabled { get => ps_.emissionEnabled_; set => ps_.emissionEnabled_ = value; }
            public MinMaxCurve rateOverTime { get => ps_.rateOverTime_; set => ps_.rateOverTime_ = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps_;

            internal ShapeModule(ParticleSystem ps)
            {
                ps_ = ps;
            }

            public bool enabled { get => ps_.shapeEnabled_; set => ps_.shapeEnabled_ = value; }
            public float radius { get => ps_.shapeRadius_; set => ps_.shapeRadius_ = value; }
            public Vector3 scale { get => ps_.shapeScale_; set => ps_.shapeScale_ = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps_;

            internal VelocityOverLifetimeModule(ParticleSystem ps)
            {
                ps_ = ps;
            }

            public bool enabled { get => ps_.velocityEnabled_; set => ps_.velocityEnabled_ = value; }
            public MinMaxCurve x { get => ps_.velocityX_; set => ps_.velocityX_ = value; }
            public MinMaxCurve y { get => ps_.velocityY_; set => ps_.velocityY_ = value; }
            public MinMaxCurve z { get => ps_.velocityZ_; set => ps_.velocityZ_ = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps_;

            internal ColorOverLifetimeModule(ParticleSystem ps)
            {
                ps_ = ps;
            }

            public bool enabled { get => ps_.colorEnabled_; set => ps_.colorEnabled_ = value; }
            public MinMaxGradient color { get => ps_.colorOverLifetime_; set => ps_.colorOverLifetime_ = value; }
        }
    }

    #endregion
}
