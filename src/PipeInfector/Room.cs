using UnityEngine;
using System.Collections.Generic;

namespace Mivalix.PipeInfector {
	/// <summary>
	/// A room with its appliances and the actors in it.
	/// </summary>
	public class Room : SceneItem {

		private Appliance[] appliances;
		private List<Actor> actors = new List<Actor>();

		/// <summary>
		/// Gathered on first use, since an actor may be assigned before Start.
		/// </summary>
		private Appliance[] Appliances {
			get {
				if(appliances == null){
					appliances = GetComponentsInChildren<Appliance>();
				}
				return appliances;
			}
		}

		public void AddActor(Actor actor){
			actors.Add(actor);
		}

		public void RemoveActor(Actor actor){
			actors.Remove(actor);
		}

		public Appliance GetRandomDoor(){
			List<Appliance> doors = new List<Appliance>();
			foreach(var appliance in Appliances){
				if(appliance.type == Appliance.Type.Door){
					doors.Add(appliance);
				}
			}
			return doors[Random.Range(0, doors.Count)];
		}
	}
}
