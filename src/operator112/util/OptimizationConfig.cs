/*
 * Holds a flat set of tuning switches and numeric settings as public fields, each defaulting to
 * its initializer's value. The [Serializable] attribute lets the whole object be stored and loaded
 * as data, so renaming a field can stop stored values from matching it. No field depends on
 * another, and the class has no logic of its own.
 */
using System;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;

namespace com.drarezo.operator112.util
{
	[Serializable]
	public class OptimizationConfig
	{
		/// <summary>
		/// Every bool from here through lowPostProcesCutscene defaults to false, so a fresh
		/// instance has these switches off.
		/// </summary>
		public bool giveNameForGameObjectInCity = false;
		public bool turnOffLayoutOnIncidentListTagDefault = false;
		public bool turnOffLayoutOnIncidentListTagSummary = false;
		public bool GetClosestPoiOfTypeTurnOff = false;
		public bool showDebugLogSeekPathTask = false;
		public bool loadingWithManyGCCollect = false;
		public bool loadingWithManyGCCollect2 = false;
		public bool lowPostProcesCutscene = false;
		/// <summary>
		/// Every bool from here to the end of the class defaults to true, so a fresh instance has
		/// these switches on.
		/// </summary>
		public bool runCutscenesLoadUnloadScene = true;
		public bool compresTileTexture = true;
		public bool compresTileHightQuality = true;
		public bool incydentAlwaysBeforeSquads = true;
		public bool carsNotLoadingFromStreamingAssets = true;
		public bool carsRadioTooltipTurnOffItems = true;
		public float timeToTurnoffText = 1f;
		public bool drawLines = true;
		public bool drawLines2 = true;
		public float timeToUpdateLines = 0.1f;
		public int waitUntilCustomCount = 1;

		public bool OnSiteDoBackground = true;
		public bool UpdateTextSeconds = true;
		public bool UpdateText2 = true;

		public bool LoadAudioCallsSlowly = true;
		public bool hideDebugAnoyingLogs = true;
		public bool groundFollowerOptymalization = true;

		public int districtupdateNFrame = 1;
		public bool gcCollectInvokeAfterDowloadTile = true;
		public int countAfterGcCollectDowloadTile = 100;
		public bool useGetPoiFast = true;
		public bool useGetPoiFast2 = true;

		public bool showDebugLogSeralizer = true;

		public float updatePathTaskTime = 0.3f;
		public float updateLineBaseMoveTask = 0.3f;

		public int maxChaseTaskAdvanced = 5000;

		public float listViewAbstract = 0.1f;

		public bool loadtextCallsInLoading = true;

		public float whenStopDrawLineCameraDistance = 35;

		public bool preparseExpressions = true;
		public bool createShortsSaveWitchOutBounds = true;

		public bool createQuadTreeForRoadGraph = true;
		public int maxObjectInQuad = 1000;
		public bool coptyStackTraceBaseMoveTask= true;
		public bool reduceRamCityTileMap = true;
		public bool showTileGraphicsAfterWaitingToWriteTextureOnDisk = true;
	}
}
