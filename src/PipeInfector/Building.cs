/*
 * A scene item that runs in edit mode and has an empty Start.
 */
namespace Mivalix.PipeInfector { 
    using UnityEngine; 
    
    [ExecuteInEditMode()]
    public class Building : SceneItem
    {
	    protected void Start ()
	    {
	    	
	    }
    }
}
