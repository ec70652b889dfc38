using UnityEngine;
using UnityEngine.UI;

namespace Mivalix.PipeInfector{
public class FillPerformances : MonoBehaviour {

	public LevelSelectionManager manager;
	public GameObject[] items;
	public Text[] buildingTexts;
	public Text[] starTexts;
	public Text[] infectionTexts;

	public void UpdateStats()
	{
		int unlock = PlayerPrefs.GetInt("Unlock", 0);

		for(int i=0;i<5;i++)
		{
			// items holds ten entries: the first five show unlocked areas up to "Unlock", the last
			// five show locked ones.
			items[i].SetActive(i <= unlock);
			items[5+i].SetActive(i > unlock);

			int r1 = 0;
			int r2 = 0;
			int r3 = 0;
			for(int j=0;j<Constants.stageCountsInAreas[i];j++)
			{
				int star = PlayerPrefs.GetInt("Stars" + (i+1) + "-" + (j+1), -1);
				// A stage counts as a building once it has a stars entry; a missing key gives -1,
				// which adds 0 stars.
				int building = star < 0 ? 0 : 1; 
				int inf	= PlayerPrefs.GetInt("Infect" + (i+1) + "-" + (j+1), 0);

				r1 += building;
				r2 += Mathf.Max(star, 0);
				r3 += inf;
			}
			buildingTexts[i].text = r1 + "/" + Constants.stageCountsInAreas[i];
			// Three stars per stage at most, so an area of 30 stages shows "n/90".
			starTexts[i].text = r2 + "/" + (Constants.stageCountsInAreas[i] * 3);
			infectionTexts[i].text = r3 + "/" + Constants.packTotalTargetInfections[i];
		}
	}

}

}// namespace
