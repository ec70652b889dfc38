/*
 * Sways each cloud left and right along a sine wave around the position it had at Start.
 */
using UnityEngine;

namespace Mivalix.PipeInfector{
public class CloudsMove : MonoBehaviour {

	public Transform[] clouds;
	public float scale = 1;
	Vector3[] startPos;
	int randomAdd;
	// Use this for initialization
	void Start () {
		startPos = new Vector3[clouds.Length];
		for(int i=0;i<clouds.Length;i++){
			startPos[i] = clouds[i].position;
		}

		// The integer range excludes 7, so the value is 0 to 6; it shifts every cloud's phase by a
		// multiple of 1.73 radians for this instance.
		randomAdd = Random.Range(0,7);
	}
	
	// Update is called once per frame
	void Update () {
		for(int i=0;i<clouds.Length;i++){
			// The amplitude is 3*scale units, and one cycle takes 16π, about 50 s of real time,
			// whatever the time scale.
			clouds[i].position = startPos[i] + scale*3*Mathf.Sin(Time.realtimeSinceStartup/8 + (i+randomAdd)*1.73f)*Vector3.right;    
		}
	}
}

}// namespace
