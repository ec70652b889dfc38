/*
 * Drives one person sprite through a room visit as a time-based state machine, stepped each
 * LateUpdate. AssignTask places the actor at a random door of the room and reserves a target
 * appliance. Tick then fades the actor in, walks it to the appliance, uses it for a given time and
 * walks it out to a random door, where it fades and is destroyed. While using an appliance with
 * water in it, the actor may become infected instead: it plays the infected animation, reports to
 * the room's game manager and fades away. State timers count from stateChangeTime, which
 * ChangeState resets.
 */
using UnityEngine;
using System;

namespace Mivalix.PipeInfector {
	public class Actor : MonoBehaviour {

		public string actorName = "A Person";

		public enum Sex{
			NoMather = 0,
			Male,
			Female
		}

		public Sex sex = Sex.Male;
		public int id;
		public State state;
		private Room room;
		private Spine.Unity.SkeletonAnimation animator;
		private MeshRenderer mRenderer;
		private Appliance targetAppliance;
		private Appliance enterAppliance;
		/// <summary>
		/// Movement covers min(walkSpeed / 4, distance) * 2 units per second. That is 0.5 units/s
		/// at walkSpeed 1, slowing inside 0.25 units of the target, for example to 0.2 units/s at
		/// 0.1 units.
		/// </summary>
		private float walkSpeed = 1f;

		private float applianceUsingTime = 5f;
		private float stateChangeTime;
		public GameObject toolboxPrefab;
		
		public AudioClip manActorInfectedSound;
		public AudioClip womenActorInfectedSound;
		public AudioClip[] walkSounds;
		
		private bool infected;
		
		private GameObject toolbox;
		private AudioSource audioSource;
		
		
		public enum State{
			None,
			Entering,
			Walking,
			UsingAppliance,
			Finished,
			Die
		}
		
		public enum ActorAnimation{
			None = 0,
			Bathtub,
			DrinkWater,
			DumpFront,
			DumpSide,
			EnterRoom,
			Infected,
			InteractDishWasher,
			InteractWashingMachine,
			Shower,
			UrinalBack,
			UrinalSide,
			Walk,
			WashHandsBack,
			WashHandsSide,
			ExitRoom
		}

		protected void Awake () 
		{
			animator = GetComponent<Spine.Unity.SkeletonAnimation>();
			mRenderer = GetComponent<MeshRenderer>();
			audioSource = GetComponent<AudioSource>();
		}
		
		private int lastMaterialID = -1;
		
		/// <summary>
		/// Passes the room's clip rectangle to every material's shader, and repeats this only when
		/// the first material's instance changes. The rect is the room center ± size × 0.637, inset
		/// by 0.08, so a room at x = 0 with width 4 clips x to -2.468..2.468. AssignTask must run
		/// before the first LateUpdate, because this reads room.
		/// </summary>
		private void ClipRendererMaterial(){
		
			if(lastMaterialID != mRenderer.material.GetInstanceID()){
		
				float diff = 0.637f;
				float clipXS = room.transform.position.x - room.width * diff + 0.08f;
				float clipYS = room.transform.position.y - room.height * diff + 0.08f;
				float clipXE = room.transform.position.x + room.width * diff - 0.08f;
				float clipYE = room.transform.position.y + room.height * diff - 0.08f;
				for(int i = 0;i < mRenderer.materials.Length;i++){
					Material mat = mRenderer.materials[i];
					mat.SetFloat("_DoClip", 1f);
					mat.SetFloat("_ClipXS", clipXS);
					mat.SetFloat("_ClipYS", clipYS);
					mat.SetFloat("_ClipXE", clipXE);
					mat.SetFloat("_ClipYE", clipYE);
					if(i == 0){
						lastMaterialID = mat.GetInstanceID();
					}
				}
			}
		}
		
		/// <summary>
		/// Spine animation names must match the enum member names, since ToString is passed. None
		/// is ignored.
		/// </summary>
		public void Animate(ActorAnimation animation, bool looping = true){
			if(animator != null && animation != ActorAnimation.None){
				animator.state.SetAnimation(0, animation.ToString(), looping);
			}
		}
		
		/// <summary>
		/// Registers with the room, reparents under it and starts at sorting order 0, the lowest
		/// this class uses, until entering ends. Front doors play the enter animation in place;
		/// side doors make the actor walk in. Returns the chosen door.
		/// </summary>
		public Appliance AssignTask(Room toRoom, Appliance appliance, float useTime, bool createToolbox){
			targetAppliance = appliance;
			room = toRoom;
			room.AddActor(this);
			transform.parent = room.transform;
			mRenderer.sortingOrder = 0;
			
			ChangeState(State.Entering);
			enterAppliance = room.GetRandomDoor();
			if(enterAppliance.facing == Appliance.Facing.Front){
				Animate(ActorAnimation.EnterRoom);
				enterAppliance.Activate();
			} else {
				Animate(ActorAnimation.Walk);
			}
			
			transform.position = enterAppliance.GetUsePosition();
			applianceUsingTime = useTime;
			targetAppliance.Reserve(this);
			if(createToolbox){
				toolbox = GameObject.Instantiate(toolboxPrefab, transform);
				// The toolbox floats 2 units above the actor and is collected only if the actor
				// gets infected.
				toolbox.transform.localPosition = Vector3.up * 2;
			}
			
			return enterAppliance;
		}
		
		private void ChangeState(State newState){
			state = newState;
			stateChangeTime = Time.time;
		}

		protected void LateUpdate () {
			Tick();
			ClipRendererMaterial();
		}
		
		public void Tick () {
		
			// Actor sounds play only while the renderer is visible to a camera.
			audioSource.enabled = mRenderer.isVisible;
		
			switch (state) {
				case State.Entering:
					// Brightness runs from black at 0.5 s after entering to full at 1.5 s.
					float a = Mathf.Clamp((Time.time - (stateChangeTime + 0.5f)) / 1f, 0f, 1f);
					mRenderer.material.color = new Color(a, a, a, 1f);
				
					// Front doors end entering on time. Side doors end it when the actor reaches a
					// point 0.6 units along the door's local x axis.
					if(Time.time > stateChangeTime + 1.5f && enterAppliance.facing == Appliance.Facing.Front){
						mRenderer.material.color = Color.white;
						mRenderer.sortingOrder = 4;
						Animate(ActorAnimation.Walk);
						ChangeState(State.Walking);
					}
				
					if(enterAppliance.facing == Appliance.Facing.Side){
						Vector3 toDoor = enterAppliance.transform.TransformPoint(0.6f, 0, 0) - transform.position;
						Vector3 dirDoor = toDoor.normalized;
						float distDoor = toDoor.magnitude;
					
						animator.Skeleton.flipX = toDoor.x < 0;
					
						transform.position += dirDoor * Mathf.Min(walkSpeed / 4f, distDoor) * Time.deltaTime * 2;
					
						if(distDoor < 0.06f){
							enterAppliance.Activate();
							mRenderer.material.color = Color.white;
							mRenderer.sortingOrder = 4;
							Animate(ActorAnimation.Walk);
							ChangeState(State.Walking);
						}
					}
				
				break;
				case State.Walking:
					
					if(Time.time > lastStep + 1f){
						lastStep = Time.time;
						// walkSounds must not be empty. A random clip plays at most once per
						// second.
						audioSource.clip = walkSounds[UnityEngine.Random.Range(0, walkSounds.Length)];
						audioSource.Play();
					}

					Vector3 targetPos = targetAppliance.GetUsePosition(targetAppliance.type == Appliance.Type.Door);
					Vector3 to = targetPos - transform.position;
					Vector3 dir = to.normalized;
					float dist = to.magnitude;
					
					animator.Skeleton.flipX = to.x < 0;
					
					transform.position += dir * Mathf.Min(walkSpeed / 4f, dist) * Time.deltaTime * 2;
					
					// Arrival within 0.06 units snaps the actor to the target. Appliances start
					// the use timer; doors end the visit in Finished at half animation speed. In
					// both cases the actor then plays the target's animation and activates it.
					if(dist < 0.06f){
						transform.position = targetPos;
						switch(targetAppliance.type){
							case Appliance.Type.Appliance:
							ChangeState(State.UsingAppliance);
							switch(sex)
							{
								case Actor.Sex.Male:
									if(targetAppliance.actorManSoundClip != null)
									{ 
										// Range(0, 3) on ints yields 0, 1 or 2, so the sound plays
										// one time in three. NoMather actors never play one.
										if(UnityEngine.Random.Range(0, 3)==0)
										{
											audioSource.clip = targetAppliance.actorManSoundClip;
											audioSource.Play();
										}
									}
								break;
								
								case Actor.Sex.Female:
									if(targetAppliance.actorWomanSoundClip != null)
									{
										if(UnityEngine.Random.Range(0, 3)==0)
										{
											audioSource.clip = targetAppliance.actorWomanSoundClip;
											audioSource.Play();
										}
									}
								break;
							
							}
							// Side appliances set the facing from the sign of their x scale,
							// inverted when reverseFacing is set.
							if (targetAppliance.facing == Appliance.Facing.Side) {
								if (targetAppliance.reverseFacing) {
									animator.Skeleton.flipX = targetAppliance.transform.localScale.x < 0;
								} else {
									animator.Skeleton.flipX = targetAppliance.transform.localScale.x > 0;
								}
							}
							
							// Actors taken inside sort at 1 and others at 3, both below the
							// walking order of 4.
							if(targetAppliance.takeActorInside) {
								mRenderer.sortingOrder = 1;
							} else {
								mRenderer.sortingOrder = 3;
							}
							break;
							case Appliance.Type.Door:
								ChangeState(State.Finished);
								animator.timeScale = 0.5f;
							break;
						}
						Animate(targetAppliance.activateAnimation);
						targetAppliance.Activate();
					}
					
				break;
				case State.UsingAppliance:
					targetAppliance.BlinkInputOutput();
					// On timeout the target becomes a random door, and applianceUsingTime becomes
					// 2 s, which Finished later reads as the exit time. ChangeState here resets
					// stateChangeTime, so the infection check below cannot also pass in this
					// frame.
					if(Time.time > stateChangeTime + applianceUsingTime){
						mRenderer.sortingOrder = 4;
						targetAppliance.Deactivate();
						targetAppliance = room.GetRandomDoor();
						applianceUsingTime = 2f;
						Animate(ActorAnimation.Walk);
						ChangeState(State.Walking);
					}
					
					// Infection becomes possible after max(2, useTime / 2) seconds: 2.5 s for a 5
					// s use, 2 s for a 3 s use. It also needs water in the appliance and
					// permission from the game manager.
					if(Time.time > stateChangeTime + Mathf.Max(2f, applianceUsingTime/2f) && targetAppliance.waterIn && room.gameManager.CanActorBeInfected()){
						mRenderer.sortingOrder = 4;
						targetAppliance.Deactivate();
						// Faces away from the room center.
						animator.Skeleton.flipX = transform.position.x - room.transform.position.x > 0;
						Animate(ActorAnimation.Infected, false);
						ChangeState(State.Die);
						if(mRenderer.isVisible){
							switch(sex)
							{
								case Actor.Sex.Male:
									room.gameManager.PlaySound(manActorInfectedSound);
								break;
								
								case Actor.Sex.Female:
									room.gameManager.PlaySound(womenActorInfectedSound);
								break;
							
							}
						}
						// The toolbox is unparented so it outlives the actor, and it is removed
						// after its 1.5 s collect animation.
						if(toolbox != null){
							toolbox.transform.parent = null;
							toolbox.transform.FindChild("Toolbox").GetComponent<Animation>().CrossFade("ToolboxCollect");
							Destroy(toolbox, 1.5f);
							room.gameManager.ToolboxCollected();
						}
					}
					
				break;
				case State.Finished:
					// Front doors fade the actor to black from 1 s to 1.5 s and drop it to order
					// 0. The actor is removed once applianceUsingTime, set to 2 s when use ended,
					// has passed.
					if(Time.time > stateChangeTime + 1f && targetAppliance.facing == Appliance.Facing.Front){
						mRenderer.sortingOrder = 0;
						a = Mathf.Clamp(1f - (Time.time - (stateChangeTime + 1f)) / 0.5f, 0f, 1f);
						mRenderer.material.color = new Color(a, a, a, 1f);
					}
					
					to = targetAppliance.GetUsePosition(false) - transform.position;
					dir = to.normalized;
					dist = to.magnitude;
					
					animator.Skeleton.flipX = to.x < 0;
					
					transform.position += dir * Mathf.Min(walkSpeed / 4f, dist) * Time.deltaTime * 2;
					
					if(Time.time > stateChangeTime + applianceUsingTime){
						room.RemoveActor(this);
						Destroy(gameObject);
					}
					
				break;
				case State.Die:
					// The green tint holds until 4 s. It is then replaced by white fading to
					// transparent over 0.5 s, and the actor is removed at 5 s.
					mRenderer.sortingOrder = 3;
					mRenderer.material.color = Color.green;
					
					// The infected flag makes the report to the game manager happen once, 2 s into
					// dying.
					if(!infected && Time.time > stateChangeTime + 2f){
						infected = true;
						room.gameManager.ActorInfected(this);
					}
					
					if(Time.time > stateChangeTime + 4f){
						a = Mathf.Clamp(1f - (Time.time - (stateChangeTime + 4f)) / 0.5f, 0f, 1f);
						mRenderer.material.color = new Color(1f, 1f, 1f, a);
					}
					
					if(Time.time > stateChangeTime + 5f){
						room.RemoveActor(this);
						Destroy(gameObject);
					}
					
				break;
			}
		}
		
		/// <summary>
		/// Time of the last footstep sound, starting at 0.
		/// </summary>
		private float lastStep;
		
		/// <summary>
		/// Left when the skeleton is flipped, otherwise right.
		/// </summary>
		public Direction GetDirection(){
			if(animator.Skeleton.flipX){
				return Direction.Left;
			}
			return Direction.Right;
		}
		
		public enum Direction{
			Right,
			Left
		}
	}
}
