using UnityEngine;
using System;
using UnityEngine.Events;

/// <summary>
/// Unified Tween Base Class.
/// </summary>
public abstract class BaseTween : MonoBehaviour
{
	public enum UpdateType
	{
		/// <summary>
		/// The values start at 1 because they are used as integer keys in TweenManager.
		/// </summary>
		Update = 1,
		LateUpdate,
		FixedUpdate,
	}

	public UnityEvent onBegin = new UnityEvent();
	public UnityEvent onEnd = new UnityEvent();

	public event Action onTweenStart;
	public event Action onTweenStop;

	public bool ignoreTimeScale = false;

	public TweenMode mode = TweenMode.Once;
	public UpdateType updateType = UpdateType.Update;

	/// It is the duration of the total length.
	public float duration = 1f;
	private float time = 0;
	/// When the state loops, it is the point at which it jumps to.
	//  In the other case, it is the time when it finally reaches 1.
	[Range(0f, 1f)]
	public float startTime;
	public bool randomStart = false;

	private bool isInit = false;
	private bool playNextEnable = true;

	public bool playOnAwake = true;
	public bool resetOnDisable = true;
	/// The mapping used to convert from plain time to some dynamic time.
	public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	private TweenManager.TweenNode tweenNode = null;

	private bool _isPlaying;
	public bool isPlaying {get{return _isPlaying;}}
	private bool _isForward;
	public bool isForward {get{return _isForward;}}

	public float progress
	{
		get
		{
			if (duration <= 0f) return 0f;
			return time / duration;
		}
	}
	/// <summary>
	/// These are exact float comparisons; UpdateTime snaps time to 0 or duration at the ends so
	/// that they hold.
	/// </summary>
	public bool isAtEnd { get { return time == duration; } }
	public bool isAtBeginning { get { return time == 0; } }
	public bool isComplete { get { return (isAtEnd && _isForward) || (isAtBeginning && !_isForward); } }

	/// Abstract method sublcasses need to implement.
	/// At runtime,this value is constantly changing.
	protected abstract void Apply (float value);

	/// Initialize
	void Init ()
	{
		if (!isInit)
		{
			isInit = true;

			_isPlaying = false;
			_isForward = true;
			playNextEnable = playOnAwake;

			OnInit();
			UpdateTime();
		}
	}

	/// public method,out class call
	public void UpdateTween (float deltaTime)
	{
		if (!isInit)
		{
			// How in some cases it appears that Awake is called after update, despite not being called durring initialisation when present in the hierarchy from the begining.
			Init ();
		}
		UpdateTime(deltaTime);
	}

	public void SetProgress(float progress)
	{
		if (!isInit)
		{
			Init ();
		}

		Apply(curve.Evaluate(progress));
	}

	/// Update sequence related variables 
	void UpdateTime (float deltaTime = 0)
	{
		if (!isInit || duration <= 0f)
		{
			return;
		}

		if (!_isForward)
		{
			deltaTime = -deltaTime;
		}
		time += deltaTime;
		
		bool end = false;

		// At an end boundary, onEnd fires when moving forward and onBegin when moving backward,
		// before the mode decides what happens next.
		if (_isForward && time >= duration || !_isForward && time <= 0f)
		{
			if(_isForward)
			{
				onEnd.Invoke();
			}
			else
			{
				onBegin.Invoke();
			}
			end = true;
		}
		
		if (end)
		{
			switch (mode)
			{
			case TweenMode.Once:
				{
					time = _isForward ? duration : 0f;
					Stop ();
					break;
				}
			case TweenMode.Loop:
				{
					// Loop wraps the overshoot. For example, with duration 1 and time 1.2, time
					// becomes 0.2, and startTime is ignored here.
					time %= duration;
					break;
				}
			case TweenMode.PingPong:
				{
					// PingPong reflects the overshoot. For example, going forward with duration 1
					// and time 1.2 gives 0.8, then direction flips. The Play call inside returns
					// early because the tween is still playing.
					time %= duration;

					if (_isForward)
						time = duration - time;
					else
						time = -time;

					ReverseAndPlay ();
					break;
				}
			}
		}

		// Progress is not clamped here, and the Loop and PingPong paths keep it within 0 to 1.
		float prg = time / duration;

		float f = curve.Evaluate (prg);
		Apply (f);
	}

	/// public method,out class call
	public void Play ()
	{
		if (!isInit)
		{
			// How in some cases it appears that Awake is called after update, despite not being called durring initialisation when present in the hierarchy from the begining.
			Init ();
		}

		// When the object is inactive the play request is deferred; OnEnable starts it.
		if (!gameObject.activeInHierarchy)
		{
			playNextEnable = true;
			
			return;
		}

		if (_isPlaying) return;
		if (randomStart)
		{
			time = UnityEngine.Random.Range(0, duration);
		}
		else
		{
			// When playing backward, the tween always starts from the end, whatever startTime is
			// set to.
			time = isForward ? startTime * duration : duration;
		}

		_isPlaying = true;
		tweenNode = TweenManager.Play(this);
		if (onTweenStart != null) onTweenStart();
		if(time == 0f)
		{
			onBegin.Invoke();
		}
		else if(time == duration)
		{
			onEnd.Invoke();
		}
		UpdateTime();
	}

	/// public method,out class call
	public void Stop ()
	{
		if (!isInit)
		{
			// How in some cases it appears that Awake is called after update, despite not being called durring initialisation when present in the hierarchy from the begining.
			Init ();
		}

		if (!gameObject.activeInHierarchy)
		{
			//	!!!IMPORTANT!!!
			playNextEnable = false;
		}
		if (!_isPlaying) return;
		_isPlaying = false;
		TweenManager.Stop (tweenNode);
		tweenNode = null;
		if (onTweenStop != null) onTweenStop();
	}

	public void ReverseAndPlay ()
	{
		_isForward = !_isForward;
		Play();
	}

	public void Reset (bool beginning = true)
	{
		if (!isInit)
		{
			// How in some cases it appears that Awake is called after update, despite not being called durring initialisation when present in the hierarchy from the begining.
			Init ();
		}

		if (beginning)
		{
			time = startTime * duration;
			_isForward = true;
		}
		else
		{
			time = duration;
			_isForward = false;
		}

		UpdateTime();
	}

	public void ResetAndPlay (bool beginning = true)
	{
		Reset(beginning);
		Play();
	}

	void OnEnable ()
	{
		if (!isInit)
		{
			// How in some cases it appears that Awake is called after update, despite not being called durring initialisation when present in the hierarchy from the begining.
			Init ();
		}

		if(playNextEnable)
		{
			Play ();
		}
	}

	void OnDisable ()
	{
		if (_isPlaying)
		{
			Stop ();
		}
		if (resetOnDisable)
		{
			// Reset on disable restores the start state and re-arms playOnAwake for the next
			// enable.
			Reset();
			playNextEnable = playOnAwake;
		}
		else
		{
			playNextEnable = false;
		}
	}

	// destroy stop tween
	void OnDestroy ()
	{
		if (tweenNode != null)
		{
			TweenManager.Stop (tweenNode);
		}
	}
	/// Initialize resource
	protected virtual void OnInit () {}
}
