/*
 * Passes animation-complete events on to the GameManager and switches the Spine animation on track
 * 1, where a trailing underscore in the name requests looping.
 */
using Spine;
using Mivalix.PipeInfector;
using UnityEngine;

namespace Mivalix.PipeInfector{
public class AnimationHandler : MonoBehaviour
{
	public GameManager gameManager;
	public Spine.Unity.SkeletonAnimation skeleton;

	public void AnimationComplete()
	{
		gameManager.AnimationComplete();
	}

	public void ChangeAnimation( string newAnimation )
	{
		// For example, "idle_" plays "idle" looped, while "idle" plays once.
		bool loop = newAnimation.EndsWith("_");
		if(loop)
		{
			newAnimation = newAnimation.Substring(0, newAnimation.Length-1);
		}
		skeleton.state.SetAnimation( 1, newAnimation, loop );
	}
} // AnimationHandler

} // namespace
