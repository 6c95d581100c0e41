// Stand-in for the Unity engine (UnityEngine): not Unity's code; just enough for the game's scripts to run here.
// Placeholders for rendering, art and sound: they hold their values and draw or play nothing.
using System;

namespace UnityEngine
{
    #region Rendering

    public class Material : Object
    {
        [SerializeField] Vector2 mainTextureScale_ = Vector2.one;

        public Material()
        {
        }

        public Material(Material source)
        {
            if (source != null)
            {
                mainTextureScale_ = source.mainTextureScale_;
                name = source.name;
            }
        }

        public Vector2 mainTextureScale
        {
            get { return mainTextureScale_; }
            set { mainTextureScale_ = value; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material material_;
        bool ownsMaterial_;

        // The renderer's own instance, copied from the shared material on first use.
        public Material material
        {
            get
            {
                if (!ownsMaterial_)
                {
                    // The copy keeps the shared material's name, while Unity appends " (Instance)"
                    // to the name of the material it makes.
                    material_ = material_ != null ? new Material(material_) : new Material();
                    ownsMaterial_ = true;
                }
                return material_;
            }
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
    }

    public class TextMesh : Component
    {
        [SerializeField] string text_ = "";

        public string text
        {
            get { return text_; }
            set { text_ = value; }
        }
    }

    // Always orthographic; ignores its rotation.
    public class Camera : Behaviour
    {
        [SerializeField] float orthographicSize_ = 5f;

        public float orthographicSize
        {
            get { return orthographicSize_; }
            set { orthographicSize_ = value; }
        }

        /// <summary>
        /// Unity lets aspect be set and otherwise derives it from the camera's viewport; this stub
        /// always takes the whole screen's width over height and has no setter.
        /// </summary>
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
                        // With no enabled camera tagged MainCamera, this stub falls back to the
                        // first usable camera of any tag, while Unity's Camera.main then gives
                        // null.
                        if (first == null)
                        {
                            first = cam;
                        }
                    }
                }
                return first;
            }
        }

        /// <summary>
        /// Unity's Camera.current is the camera rendering at that moment and is null outside
        /// rendering callbacks; this stub always returns main.
        /// </summary>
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
        [SerializeField] AnimationClip[] animationClips_;

        // Engine-side: a controller with a state per clip, named as the clip; the first is the default state.
        public RuntimeAnimatorController(params AnimationClip[] clips)
        {
            animationClips_ = clips;
        }

        public AnimationClip[] animationClips
        {
            get { return animationClips_; }
        }
    }

    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
    }

    public class AnimationClip : Object
    {
        [SerializeField] float length_;
        AnimationEvent[] events_ = new AnimationEvent[0];

        // Engine-side: a placeholder clip of that length in seconds.
        public AnimationClip(float length)
        {
            length_ = length;
        }

        public float length
        {
            get { return length_; }
        }

        public AnimationEvent[] events
        {
            get { return events_; }
        }

        public void AddEvent(AnimationEvent evt)
        {
            Array.Resize(ref events_, events_.Length + 1);
            events_[events_.Length - 1] = evt;
        }
    }

    // Animates nothing; sends the events of the clip of the state it plays to its object, each once at its time.
    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController runtimeAnimatorController_;
        AnimationClip clip_;
        float time_;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return runtimeAnimatorController_; }
            set { runtimeAnimatorController_ = value; }
        }

        // engine-side: the state last played
        public string CurrentState { get; private set; }

        public void Play(string stateName)
        {
            CurrentState = stateName;
            clip_ = runtimeAnimatorController_ != null ? Array.Find(runtimeAnimatorController_.animationClips, c => c.name == stateName) : null;
            time_ = 0f;
        }

        internal override void EngineTick(float unscaledDelta)
        {
            if (CurrentState == null && runtimeAnimatorController_ != null && runtimeAnimatorController_.animationClips.Length > 0)
            {
                Play(runtimeAnimatorController_.animationClips[0].name);
            }
            if (clip_ == null)
            {
                return;
            }
            float from = time_;
            time_ += unscaledDelta * Time.timeScale;
            foreach (AnimationEvent evt in clip_.events)
            {
                if (evt.time >= from && evt.time < time_)
                {
                    gameObject.SendMessage(evt.functionName);
                }
            }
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

    // Plays for its clip's length in real (unscaled) frame time; makes no sound.
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip clip_;
        [SerializeField] float volume_ = 1f;
        [SerializeField] bool loop_;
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

        public bool loop
        {
            get { return loop_; }
            set { loop_ = value; }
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

        /// <summary>
        /// The stub has no playOnAwake, so an enabled source with a clip always starts playing, as
        /// a Unity source does only when playOnAwake is set.
        /// </summary>
        internal override void EngineEnable()
        {
            if (clip_ != null)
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
            time_ += unscaledDelta;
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

    /// <summary>
    /// Unity's enum also has Curve and TwoCurves; only the two constant modes exist in this stub,
    /// with Unity's values.
    /// </summary>
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        TwoConstants = 3,
    }

    /// <summary>
    /// Unity's enum also has Color, TwoColors, TwoGradients and RandomColor; only Gradient exists
    /// in this stub, with Unity's value.
    /// </summary>
    public enum ParticleSystemGradientMode
    {
        Gradient = 1,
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
        [SerializeField] GradientAlphaKey[] alphaKeys_ = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])alphaKeys_.Clone(); }
        }
    }

    // Module values live in serialised fields of the ParticleSystem; the module structs read and write them.
    public class ParticleSystem : Component
    {
        [SerializeField] float duration_ = 5f;
        [SerializeField] MinMaxCurve startLifetime_ = 5f;
        [SerializeField] MinMaxCurve startSpeed_ = 5f;
        [SerializeField] MinMaxCurve startSize_ = 1f;
        [SerializeField] MinMaxCurve rateOverTime_ = 10f;
        [SerializeField] float shapeRadius_ = 1f;
        [SerializeField] Vector3 shapeScale_ = Vector3.one;
        [SerializeField] MinMaxCurve velocityX_;
        [SerializeField] MinMaxGradient colorOverLifetime_ = new Gradient();

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        // engine-side: particles emitted so far
        public int EmittedCount { get; private set; }

        /// <summary>
        /// Only the counter grows; no particle is made, unlike Unity's Emit, which spawns
        /// particles.
        /// </summary>
        public void Emit(int count)
        {
            EmittedCount += count;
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

            public ParticleSystemCurveMode mode
            {
                get { return mode_; }
            }

            public float constant
            {
                get { return constantMax_; }
                set { constantMax_ = value; }
            }

            public float constantMin
            {
                get { return constantMin_; }
            }

            public float constantMax
            {
                get { return constantMax_; }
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

            public MinMaxGradient(Gradient gradient)
            {
                mode_ = ParticleSystemGradientMode.Gradient;
                gradient_ = gradient;
            }

            public ParticleSystemGradientMode mode
            {
                get { return mode_; }
            }

            public Gradient gradient
            {
                get { return gradient_; }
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
            /// <summary>
            /// Read-only in this stub, while Unity's startSpeed also has a setter.
            /// </summary>
            public MinMaxCurve startSpeed => ps_.startSpeed_;
            public MinMaxCurve startSize { get => ps_.startSize_; set => ps_.startSize_ = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps_;

            internal EmissionModule(ParticleSystem ps)
            {
                ps_ = ps;
            }

            public MinMaxCurve rateOverTime { get => ps_.rateOverTime_; set => ps_.rateOverTime_ = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps_;

            internal ShapeModule(ParticleSystem ps)
            {
                ps_ = ps;
            }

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

            public MinMaxCurve x { get => ps_.velocityX_; set => ps_.velocityX_ = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps_;

            internal ColorOverLifetimeModule(ParticleSystem ps)
            {
                ps_ = ps;
            }

            /// <summary>
            /// Read-only in this stub, while Unity's color can also be set, and this module has no
            /// enabled flag, unlike Unity's.
            /// </summary>
            public MinMaxGradient color => ps_.colorOverLifetime_;
        }
    }

    #endregion
}
