/*
 * Makes the Escape key press the assigned button, or the Button on the same object, when it is
 * interactable and active and no TutorialManager instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mivalix.PipeInfector{
public class BackButton : MonoBehaviour {

	public Button button;

	public bool destroyOnBack;

	protected void Start()
		{
			if(button==null)
			{
				button = GetComponent<Button>();
			}
	}

	protected void Update () {

		if(button!=null)
			{
			if(Input.GetKeyDown(KeyCode.Escape) && button.interactable && button.isActiveAndEnabled)
			{
				if(TutorialManager.instance==null)
				{
					button.onClick.Invoke();
					if(destroyOnBack)
					{
						// Destroys only this component, so later Escape presses no longer trigger
						// the button.
						Destroy(this);	
					}
				}
				
			}
		}
	}
}
} // namespace
