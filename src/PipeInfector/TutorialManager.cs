using UnityEngine;

namespace Mivalix.PipeInfector {
	public class TutorialManager : MonoBehaviour {

		/// <summary>
		/// The tutorial now shown, or null.
		/// </summary>
		public static TutorialManager instance;

		protected void Awake(){
			instance = this;
		}

		protected void OnDestroy(){
			if(instance == this){
				instance = null;
			}
		}
	}
}
