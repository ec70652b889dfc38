/*
 * Fills the area summary from saved PlayerPrefs. For each of five areas it toggles unlocked or
 * locked items and totals completed stages, stars and infections.
 */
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
			// items[0..4] show the areas up to the saved "Unlock" index, and items[5..9] show the
			// locked ones.
			items[i].SetActive(i <= unlock);
			items[5+i].SetActive(i > unlock);

			int buildingCount = 0;
			int starCount = 0;
			int infectionCount = 0;
			for(int j=0;j<Constants.stageCountsInAreas[i];j++)
			{
				int star = PlayerPrefs.GetInt("Stars" + (i+1) + "-" + (j+1), -1);
				// A missing "Stars{area}-{stage}" key gives -1, so that stage counts as neither
				// built nor starred; keys are 1-based, such as "Stars2-7".
				int building = star < 0 ? 0 : 1; 
				int inf	= PlayerPrefs.GetInt("Infect" + (i+1) + "-" + (j+1), 0);

				buildingCount += building;
				starCount += Mathf.Max(star, 0);
				infectionCount += inf;
			}
			buildingTexts[i].text = buildingCount + "/" + Constants.stageCountsInAreas[i];
			starTexts[i].text = starCount + "/" + (Constants.stageCountsInAreas[i] * 3);
			infectionTexts[i].text = infectionCount + "/" + Constants.packTotalTargetInfections[i];
		}
	}

}

}// namespace
