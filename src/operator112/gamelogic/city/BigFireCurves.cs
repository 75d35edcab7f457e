/*
 * Samples three fire curves set in the Unity inspector. EvaluateFire narrows its double input to
 * float, and each result follows the curve's shape and wrap mode.
 */
namespace com.drarezo.operator112.gamelogic.city
{
	using UnityEngine;

	public class BigFireCurves : MonoBehaviour
	{
		[SerializeField] private AnimationCurve fireCurve;
		[SerializeField] private AnimationCurve burningOutCurve;
		[SerializeField] private AnimationCurve burnedOutCurve;

		public float EvaluateFire(double fire)
		{
			return fireCurve.Evaluate((float) fire);
		}

		public float EvaluateBurningOut(float fire)
		{
			return burningOutCurve.Evaluate(fire);
		}

		public float EvaluateBurnedout(float fire)
		{
			return burnedOutCurve.Evaluate(fire);
		}
	}
}
