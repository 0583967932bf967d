// Stand-in for the Unity engine's renderers, animation, audio and UI: nothing is drawn or heard.
// SpriteRenderer.isVisible is true while it is active, enabled and inside the main camera's view;
// Animator triggers and played states can carry events (after a delay a method is sent to an
// object), as animation clips do; AudioSource plays for its clip's length.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Sprite : Object
	{
		public Vector2 size = new Vector2(1, 1);
		public Sprite(string name) { this.name = name; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;
		public virtual bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		public override bool isVisible
		{
			get
			{
				if (!base.isVisible || Camera.main == null) return false;
				Vector3 v = Camera.main.WorldToViewportPoint(transform.position);
				Vector3 s = transform.lossyScale;
				Vector2 size = sprite != null ? sprite.size : new Vector2(1, 1);
				float cam = Camera.main.orthographicSize * 2;
				float hx = Math.Abs(size.x * s.x) / (cam * Camera.main.aspect) / 2, hy = Math.Abs(size.y * s.y) / cam / 2;
				return v.x + hx >= 0 && v.x - hx <= 1 && v.y + hy >= 0 && v.y - hy <= 1;
			}
		}
	}

	public class LineRenderer : Renderer
	{
		public Vector3[] positions = new Vector3[2];
		public void SetPosition(int i, Vector3 p) { positions[i] = p; }
	}

	public class TrailRenderer : Renderer { }

	public class ParticleSystem : Component
	{
		public Color startColor = Color.white;
		public int maxParticles = 1000;
		[NonSerialized] public bool isPlaying;
		/// <summary>
		/// Only sets the flag; no particles exist here, unlike Unity, which emits them.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	/// <summary>An event of a clip: when the trigger is set or the state played, after delay seconds the
	/// method is sent (with its argument, if any) to target.</summary>
	[Serializable]
	public class AnimationEvent
	{
		public string trigger;
		public float delay;
		public GameObject target;
		public string method;
		public object argument;
	}

	public class Animator : Behaviour
	{
		public float speed = 1;
		public List<AnimationEvent> events = new List<AnimationEvent>();
		[NonSerialized] public string lastTrigger;

		public void SetTrigger(string name) { lastTrigger = name; Fire(name); }
		public void Play(string state) { Play(state, 0, 0); }
		public void Play(string state, int layer, float normalizedTime) { lastTrigger = state; Fire(state); }

		void Fire(string name)
		{
			foreach (var e in events.Where(e => e.trigger == name).ToList())
			{
				var ev = e;
				// With speed zero the delay is used as it stands, so the event still fires; an
				// Animator at speed zero in Unity does not advance and its events do not fire.
				Engine.After(speed > 0 ? ev.delay / speed : ev.delay, false, () =>
				{
					if (this && enabled && gameObject.activeInHierarchy && ev.target && ev.target.activeInHierarchy)
						ev.target.SendMessage(ev.method, ev.argument);
				});
			}
		}

		public void AddEvent(string trigger, float delay, GameObject target, string method, object argument = null)
		{
			events.Add(new AnimationEvent { trigger = trigger, delay = delay, target = target, method = method, argument = argument });
		}
	}

	public class AudioClip : Object
	{
		public float length;
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float pitch = 1;
		public bool loop;
		[NonSerialized] float startedAt = -1;
		[NonSerialized] float offset;
		[NonSerialized] public AudioClip lastOneShot;

		public void Play() { startedAt = Time.unscaledTime; offset = 0; }
		public void Stop() { startedAt = -1; }
		/// <summary>
		/// Only records the clip: isPlaying and time ignore it and nothing is heard, while Unity
		/// plays the clip alongside the current one.
		/// </summary>
		public void PlayOneShot(AudioClip c) { lastOneShot = c; }

		public bool isPlaying
		{
			get { return startedAt >= 0 && clip != null && (loop || Elapsed < clip.length); }
		}

		float Elapsed { get { return offset + (Time.unscaledTime - startedAt) * Math.Abs(pitch); } }

		public float time
		{
			get { if (!isPlaying) return 0; return loop && clip.length > 0 ? Elapsed % clip.length : Elapsed; }
			set { if (startedAt >= 0) { startedAt = Time.unscaledTime; offset = value; } }
		}
	}

	public class Canvas : Behaviour
	{
		public float scaleFactor = 1;
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction a) { listeners.Add(a); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke() { foreach (var l in listeners.ToList()) l(); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class Button : Behaviour
	{
		[NonSerialized] public UnityEngine.Events.UnityEvent onClick = new UnityEngine.Events.UnityEvent();
		public bool interactable = true;
	}
}

namespace UnityEngine.EventSystems { }
namespace UnityEngine.Serialization { }
