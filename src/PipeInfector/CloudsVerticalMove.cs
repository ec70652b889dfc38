using UnityEngine;

namespace Mivalix.PipeInfector{
public class CloudsVerticalMove : MonoBehaviour {

	public RectTransform[] clouds;
	public float scale = 1;
	Vector3[] startPos;
	// Use this for initialization
	void Start () {
		startPos = new Vector3[clouds.Length];
		for(int i=0;i<clouds.Length;i++){
			startPos[i] = clouds[i].anchoredPosition;
		}
	}
	
	// Update is called once per frame
	void Update () {
		for(int i=0;i<clouds.Length;i++){
			// Sways ±50·scale along anchored x, with a period of about 19 s. Scaled time freezes
			// it while timeScale is zero.
			clouds[i].anchoredPosition = startPos[i] + scale*50*Mathf.Sin(Time.time/3 + i*1.73f)*Vector3.right;    
		}
	}
}

}// namespace
