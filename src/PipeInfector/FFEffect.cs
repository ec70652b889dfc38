/*
 * Drives a jittering effect. Awake spawns numberOfLines child sprites, each chasing a random
 * target that is replaced every 0.1–0.2 s, while the whole object drifts toward a vertical offset
 * that is picked again every 0.2–0.5 s. OnEnable and OnDisable show or hide the lines and switch
 * the AudioSource that Awake fetches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mivalix.PipeInfector{
public class FFEffect : MonoBehaviour {

	/// <summary>
	/// This is a value type, so changes to a copy read from the list last only when written back by
	/// index.
	/// </summary>
	public struct Line{
		public Transform transform;
		public float time;
		public Vector3 target;
	}

	List<Line> lines = new List<Line>();

	public int numberOfLines = 20;
	public float range = 5;
	Vector3 toPosition;
	float nextTime;
	
	public Sprite ffSprite;
	AudioSource sound;

	protected void OnEnable()
	{
		sound.enabled = true;
		for(int i=0;i<lines.Count;i++)
		{
			lines[i].transform.gameObject.SetActive(true);
		}	
	}

	protected void OnDisable()
	{
		sound.enabled = false;
		for(int i=0;i<lines.Count;i++)
		{
			lines[i].transform.gameObject.SetActive(false);
		}	
	}

	// Use this for initialization
	protected void Awake () {
		sound = GetComponent<AudioSource>();
		for(int i=0;i<numberOfLines;i++)
		{
			var o = new GameObject("Line");
			// The line starts hidden; the first OnEnable, which Unity runs after Awake, activates
			// it.
			o.SetActive(false);
			o.transform.localPosition = new Vector3(Random.Range(-range * 4, range * 4), Random.Range(-range, range), 0);
			o.AddComponent<SpriteRenderer>().sprite =ffSprite;
			o.GetComponent<SpriteRenderer>().sortingOrder = 100;

			o.transform.localScale = new Vector3(2,4,1);
			o.transform.parent = transform;
			Line l;
			l.transform = o.transform;
			l.time = Time.time + Random.Range(0.1f, 0.2f);
			l.target = new Vector3(Random.Range(-range * 4, range * 4), Random.Range(-range, range), 0);

			lines.Add(l);
		}

		toPosition = new Vector3(0, Random.Range(0f, -range * 2), 1);
		nextTime = Time.time + Random.Range(0.2f, 0.5f);
	}
	
	// Update is called once per frame
	protected void Update () {
		for(int i=0;i<lines.Count;i++)
		{
			var li = lines[i];
			// Each frame moves the line deltaTime*10 of the remaining distance, about 0.16 at 60
			// fps, so it eases toward its target.
			li.transform.localPosition = Vector3.Lerp(li.transform.localPosition, li.target, Time.deltaTime * 10);

			if(Time.time > li.time)
			{
				li.time = Time.time + Random.Range(0.1f, 0.2f);
				li.target = new Vector3(Random.Range(-range * 4, range * 4), Random.Range(-range, range), 0);
				// The write-back is needed because li is a struct copy; without it the new time
				// and target would be lost.
				lines[i] = li;
			}
		}
		transform.localPosition = Vector3.Lerp(transform.localPosition,  toPosition, Time.deltaTime * 8);

		if(Time.time > nextTime)
		{
			toPosition = new Vector3(0, Random.Range(0f, -range * 2), 1);
			nextTime = Time.time + Random.Range(0.2f, 0.5f);
		}

	}
}

}// namespace
