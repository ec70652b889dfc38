/*
 * Holds the inspector references for the level completion panel (coin and star texts, two canvas
 * groups and the star skeleton), with no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Spine.Unity;

namespace Mivalix.PipeInfector
{
    public class LevelCompletionPanel : MonoBehaviour
    {       
        public Text stageCoinsText, stageCoins, starsText, starsCoins, coinBoosterText, coinBoosterCoins, doubleUpCoins, totalCoins;
        public CanvasGroup coinBoosterCanvas, doubleUpCanvas;
        public SkeletonGraphic stars;
    }
}
