using UnityEngine;

namespace Mivalix.PipeInfector {
	/// <summary>
	/// Something in a room that an actor uses, or a door the actor enters and leaves by.
	/// </summary>
	public class Appliance : MonoBehaviour {

		public enum Facing{
			Front,
			Side
		}

		public enum Type{
			Appliance,
			Door
		}

		public Type type;
		public Facing facing;
		public bool reverseFacing;
		public bool takeActorInside;
		public Actor.ActorAnimation activateAnimation;
		public AudioClip actorManSoundClip;
		public AudioClip actorWomanSoundClip;

		/// <summary>
		/// The water the level's pipes bring, set in the scene.
		/// </summary>
		public bool waterIn;

		/// <summary>
		/// Local point: the spot inside the room for a door, the use spot for other appliances.
		/// </summary>
		public Vector3 useOffset;

		/// <summary>
		/// Input and output markers, blinked while the appliance is used.
		/// </summary>
		public SpriteRenderer[] markers;

		private Actor actor;

		/// <summary>
		/// For a door, false is the door itself and true the spot inside the room.
		/// </summary>
		public Vector3 GetUsePosition(bool inside = false){
			if(type == Type.Door && !inside){
				return transform.position;
			}
			return transform.TransformPoint(useOffset);
		}

		public void Reserve(Actor actor){
			this.actor = actor;
		}

		public void Activate(){
			Animation animation = GetComponent<Animation>();
			if(animation != null){
				animation.Play();
			}
		}

		public void Deactivate(){
			Animation animation = GetComponent<Animation>();
			if(animation != null){
				animation.Stop();
			}
			foreach(var marker in markers){
				marker.enabled = true;
			}
			actor = null;
		}

		public void BlinkInputOutput(){
			foreach(var marker in markers){
				marker.enabled = ((int)(Time.time * 4f)) % 2 == 0;
			}
		}
	}
}
