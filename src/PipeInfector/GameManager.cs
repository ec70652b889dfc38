using UnityEngine;
using UnityEngine.UI;

namespace Mivalix.PipeInfector {
	/// <summary>
	/// Keeps the level's infection count against its target and plays the game sounds.
	/// </summary>
	public class GameManager : MonoBehaviour {

		public int target;
		public Text counterText;
		public AnimationHandler infector;

		private int infections;
		private AudioSource audioSource;

		protected void Awake(){
			audioSource = GetComponent<AudioSource>();
			foreach(var item in GetComponentsInChildren<SceneItem>(true)){
				item.gameManager = this;
			}
		}

		public bool CanActorBeInfected(){
			return infections < target;
		}

		/// <summary>
		/// Keeps the stage's best and adds any rise of it to the total infections.
		/// </summary>
		public void ActorInfected(Actor actor){
			infections++;
			string key = "Infect" + PlayerPrefs.GetInt("Area", 1) + "-" + PlayerPrefs.GetInt("Stage", 1);
			int best = PlayerPrefs.GetInt(key, 0);
			int newBest = Mathf.Max(best, infections);
			PlayerPrefs.SetInt(key, newBest);
			PlayerPrefs.SetInt("Infection", PlayerPrefs.GetInt("Infection", 0) + newBest - best);
		}

		public void Score(){
			counterText.text = infections + "/" + target;
		}

		public void ToolboxCollected(){
			PlayerPrefs.SetInt("ToolBox", PlayerPrefs.GetInt("ToolBox", Constants.defaultToolboxCount) + 1);
		}

		public void PlaySound(AudioClip clip){
			audioSource.PlayOneShot(clip);
		}

		public void AnimationComplete(){
			infector.ChangeAnimation("Idle_");
		}
	}
}
