/*
 * Shows a car's water level by setting a sprite mask's alpha cutoff from the car's onWaterUpdate
 * event, which is subscribed in Awake and removed in OnDestroy.
 */
using com.drarezo.operator112.gamelogic.onsite;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.gamelogic.onsite
{
public class OnsiteWaterBar : MonoBehaviour {
	
	[SerializeField] 
	private OnsiteCar car;

	[SerializeField] 
	private SpriteMask mask;                                                                                       

	private void Awake ()
	{
		car.onWaterUpdate += UpdateWaterBar;
	}

	public void UpdateWaterBar (float fraction)
	{
		// A full tank (1) gives cutoff 0; 0.25 gives 0.75.
		mask.alphaCutoff = 1.0f - fraction;
	}

	private void OnDestroy ()
	{
		car.onWaterUpdate -= UpdateWaterBar;
	}
}
}
