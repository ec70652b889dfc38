/*
 * Collects shared game numbers in one static class; the five-entry arrays line up with the five
 * areas that FillPerformances indexes 0 to 4.
 */
using UnityEngine;

namespace Mivalix.PipeInfector{
public static class Constants
{
	public const int floorCellWidth = 5;
	public const int floorCellHeight = 4;
	/// <summary>
	/// Stage count per area. FillPerformances loops over these stages and takes three stars per
	/// stage as the maximum, so 30 stages give 90.
	/// </summary>
	public static int[] stageCountsInAreas = new int[]{ 30, 40, 45, 56, 61 };
	public const float scale = 0.75f;
	public const float doubleInfectPeriod = 1800f;
	
	public const int defaultResolveCount = 1;
	public const int defaultHintCount = 1;
	public const int defaultSlowCount = 1;
	public const int defaultPauseCount = 1;
	public const int defaultReviveCount = 1;
	public const int defaultCoinCount = 1000;
	public const int defaultToolboxCount = 1;
	public const int rewardAdFreeCoinAmount = 200;
	public const int facebookFreeCoinAmount = 2000;
	public const int rateUsFreeCoinAmount = 3000;

	public const int defaultDoubleCoinCount = 0;

	public const int hintBoosterTimeout = 60;
	public const int pauseBoosterTimeout = 20;
	public const int slowBoosterTimeout = 45;
	public const int paidReviveTimeout = 30;
	public const int freeReviveTimeout = 15;

	/// <summary>
	/// Per-area infection totals, shown as the denominator beside the summed "Infect" values.
	/// </summary>
	public static int[] packTotalTargetInfections = new int[] { 246, 312, 541, 679, 854 };
	public static int[] packRequiredInfects = new int[] { 0, 170, 430, 900, 1600 };

	
}
	
}// namespace
