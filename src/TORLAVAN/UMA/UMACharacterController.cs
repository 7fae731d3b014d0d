/*
 * Drives a generated UMA character. It builds the avatar from a recipe and race, tracks its
 * velocity each frame, maps a CharacterState to Animator booleans, and plays animation clips and
 * voice audio. Awake starts a load when both recipe and race are set. A load waits for UMAProxy,
 * generates the avatar on this object, then fires EventLoaded and applies the current state.
 * Setting state runs UpdateState only when the value changes. The animation and sound coroutines
 * set the state back when they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TORLAVAN.UMA
{
	[DisallowMultipleComponent]
	public class UMACharacterController : MonoBehaviour
	{
		public UMACharacterRecipe recipe;
		public global::UMA.RaceData race;

		public global::UMA.UMAData umaData
		{
			get;
			private set;
		}

		public UnityEngine.Animator animator
		{
			// Null until a load has found a UMAData on this object. Unity's bool conversion also
			// treats a destroyed UMAData as missing.
			get { return umaData ? umaData.animator : null; }
		}

		public bool HasCharacterLoaded { get; private set; }

		/// <summary>
		/// World-space velocity in units per second, from the position change since the previous
		/// Update; for example, moving 0.1 in a 0.02 s frame gives 5.
		/// </summary>
		public Vector3 MovementDelta
		{
			get;
			private set;
		}

		private CharacterState _state;
		public CharacterState state
		{
			get { return _state; }
			set
			{
				// Equal values return early, so assigning the same state does not re-run
				// UpdateState or respawn the teleport smoke.
				if (value == _state)
				{
					return;
				}
				_state = value;
				UpdateState();
			}
		}

		private int _lastTalkIndex;
		private float _textureLockTime;

		private Vector3 previousPosition;
		private AudioSource _source;
		/// <summary>
		/// Seconds waited between spectrum checks while the clip is audible.
		/// </summary>
		public float talkSpeed = 0.14f;

		public event UMACharacterControllerEvent EventLoaded;

		protected void Awake()
		{
			enabled = true;
			this.previousPosition = this.transform.position;

			this._state = CharacterState.Idle;
			this.HasCharacterLoaded = false;
			this._source = this.GetComponent<AudioSource>();
			// Loads a clone of the assigned recipe rather than the recipe object itself.
			if (this.recipe != null && this.race != null)
			{
				this.LoadCharacter(this.recipe.Clone(), this.race, this.isGuide);
			}
		}

		protected void Update()
		{
			Vector3 currentPosition = this.transform.position;
			this.MovementDelta = (currentPosition - this.previousPosition) / Time.deltaTime;
			this.previousPosition = currentPosition;
		}

		public YieldInstruction LoadCharacter(UMACharacterRecipe r, bool isGuide = false)
		{
			return this.LoadCharacter(r, this.race, isGuide);
		}

		public YieldInstruction LoadCharacter(UMACharacterRecipe r, global::UMA.RaceData race, bool isGuide = false)
		{
            this.isGuide = isGuide;
			// Runs on CoroutineProxy rather than on this component, so StopAllCoroutines in
			// PlayAnimation does not cancel a load. The returned instruction lets callers yield
			// until loading ends.
			return CoroutineProxy.instance.StartCoroutine(
					this.RoutineLoadCharacter(r, race));
		}

		private IEnumerator RoutineLoadCharacter(UMACharacterRecipe r, global::UMA.RaceData race, bool frameDelay = false)
		{
			// A null race ends the load without changing anything or firing EventLoaded.
			if (race == null)
			{
				yield break;
			}

			// Starts UMAProxy loading once, then polls each frame until it reports loaded.
			if (!UMAProxy.instance.IsLoaded)
			{
				UMAProxy.instance.Load();
				while (!UMAProxy.instance.IsLoaded)
				{
					yield return null;
				}
			}

			if (frameDelay)
			{
				yield return new WaitForSeconds(1f);
			}

			// An exception here is logged and marks the character as not loaded. The state is
			// reapplied after EventLoaded, so the new animator receives the current booleans.
			try
			{
				UMAProxy.instance.Generate(r, race, this.gameObject);
				UtilsGeneric.SetLayer(this.transform, this.gameObject.layer);
				this.umaData = this.GetComponent<global::UMA.UMAData>();
				this.recipe = r;
				this.race = race;
				this.HasCharacterLoaded = true;

				if (this.EventLoaded != null)
				{
					this.EventLoaded(this);
				}
				this.UpdateState();
			}
			catch (Exception e)
			{
				this.HasCharacterLoaded = false;
				Debug.LogException(e);
			}
		}

		public float PlayAnimation(string stateName, float lengthOffset = 0, float speed = 1f, bool looping = false)
		{

			if (this.animator == null)
			{
				return 0;
			}
			// Duration is the clip length minus lengthOffset, divided by speed; for example, a 2 s
			// clip with offset 0.5 and speed 1.5 gives 1 s.
			float duration = (UtilsAnimation.GetAnimatorClipLength(this.animator, stateName) - lengthOffset) / speed;
			// Stops every coroutine on this component, including a running _PlaySound, so only the
			// newest animation returns the state to Idle.
			this.StopAllCoroutines();
			this.StartCoroutine(this._PlayAnimation(stateName, duration, speed, looping));
			return duration;
		}

		IEnumerator _PlayAnimation(string clipName, float duration, float speed, bool looping)
		{
			this.animator.speed = speed;
			this.animator.Play(clipName);
			// Non-looping clips reset the state to Idle after the computed duration; looping clips
			// leave the state as it is.
			if (!looping)
			{
				yield return new WaitForSeconds(duration);
				this.state = CharacterState.Idle;
			}
		}

		public AudioClip PlaySound(AudioClip clip)
		{
			if (this.gameObject.activeInHierarchy)
			{
				this.gameObject.SetActive(true);
				this.StopCoroutine("PlaySound");
				this.StartCoroutine(this._PlaySound(clip));
			}
			// The clip is returned even when the object is inactive and nothing plays.
			return clip;
		}

		public AudioClip PlaySound(string resource)
		{
			// Loads the clip by path from Resources.
			return this.PlaySound(Resources.Load<AudioClip>(resource));
		}

		IEnumerator _PlaySound(AudioClip clip)
		{
			// Records the state at the start and restores it when the loop ends.
			CharacterState lastState = this.state;
			this._source.clip = clip;
			this._source.Play();
			int samples = 512;
			int count = 0;
			float[] spectrum = new float[samples];

			// Runs at least two passes even if playback has already stopped, and averages 512
			// spectrum bins on each pass. Above 0.0001 it waits talkSpeed seconds, otherwise one
			// frame.
			while (this._source.isPlaying || count < 2)
			{
				this._source.GetSpectrumData(spectrum, 0, FFTWindow.BlackmanHarris);
				float volume = 0;
				for (int x = 0; x < samples; x++)
				{
					volume += spectrum[x];
				}
				volume /= samples;
				if (volume > 0.0001f)
				{
					yield return new WaitForSeconds(this.talkSpeed);
				}
				else
				{
					yield return null;
				}
				count++;
			}
			this.state = lastState;
		}

		public void StopSound()
		{
			if (this._source.isPlaying)
			{
				this._source.Stop();
			}
			this._source.clip = null;
		}

		/// <summary>
		/// For each state with a case, sets one of Walking, Jump, Teleport and StartIsland and
		/// clears the other three. IsPlayer is always set from isGuide whenever an animator exists.
		/// </summary>
		private void UpdateState()
		{
			if (this.animator != null)
			{
				//Indicates if the current UMA is the Player or not
				this.animator.SetBool("IsPlayer", !this.isGuide);
			}
			switch (this._state)
			{
				case CharacterState.Idle:
					if (this.animator != null)
					{
						this.animator.SetBool("Walking", false);
						this.animator.SetBool("Jump", false);
						this.animator.SetBool("Teleport", false);
						this.animator.SetBool("StartIsland", false);
					}
					break;

				case CharacterState.Walking:
					if (this.animator != null)
					{
						this.animator.SetBool("Walking", true);
						this.animator.SetBool("Jump", false);
						this.animator.SetBool("Teleport", false);
						this.animator.SetBool("StartIsland", false);
					}
					break;
				case CharacterState.Jumping:
					if (this.animator != null)
					{
						this.animator.SetBool("Jump", true);
						this.animator.SetBool("Walking", false);
						this.animator.SetBool("Teleport", false);
						this.animator.SetBool("StartIsland", false);
					}
					break;
				case CharacterState.Teleporting:
					// Teleporting replaces any earlier smoke with a new Smoke_Teleport instance
					// from Resources, placed 1.2 units above this object's origin. This happens
					// even when no animator exists yet.
					this.DisableSmokeParticle();
					this.smokeParticle = GameObject.Instantiate(Resources.Load("Smoke_Teleport") as GameObject);
					this.smokeParticle.name = "Smoke_Teleport";
					this.smokeParticle.transform.SetParent(this.transform);
					this.smokeParticle.transform.localPosition = new Vector3(0, 1.2f, 0);
					if (this.animator != null)
					{
						this.animator.SetBool("Teleport", true);
						this.animator.SetBool("Jump", false);
						this.animator.SetBool("Walking", false);
						this.animator.SetBool("StartIsland", false);
					}
					break;

				case CharacterState.IslandIntro:
					if (this.animator != null)
					{
						this.animator.SetBool("StartIsland", true);
						this.animator.SetBool("Teleport", false);
						this.animator.SetBool("Jump", false);
						this.animator.SetBool("Walking", false);
					}
					break;
			}

		}

		private void DisableSmokeParticle()
		{
			if (this.smokeParticle != null)
			{
				UnityEngine.Object.Destroy(this.smokeParticle);
			}
		}

		private GameObject smokeParticle;

		/// <summary>
		/// Set by each LoadCharacter call and read by UpdateState for the IsPlayer flag.
		/// </summary>
		private bool isGuide = false;
		public delegate void UMACharacterControllerEvent(UMACharacterController sender);
	}
}
