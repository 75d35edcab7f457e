/*
 * A ScriptableObject asset that holds the fire curves plus two decay curves, one sampled by rain
 * and one by fuel; CreateAssetMenu adds it to Unity's create menu. Each method samples one curve.
 * It wraps that call in a named profiler sample only while BigFireGrid.debuginProfiling is set.
 */
namespace com.drarezo.operator112.gamelogic.city
{
using UnityEngine;

[CreateAssetMenu(fileName = "BigFireCurvesConfig", menuName = "ScriptableObjects/BigFireCurvesConfig")]
public class BigFireCurvesConfig : ScriptableObject
{
	public AnimationCurve fireCurve;
	public AnimationCurve burningOutCurve;
	public AnimationCurve burnedOutCurve;
	public AnimationCurve fireDecayOnRain;
	public AnimationCurve fireDecayOnFuel;

	public float EvaluateFire(double fire)
	{
		if (BigFireGrid.debuginProfiling)
			UnityEngine.Profiling.Profiler.BeginSample("fireCurve.Evaluate");
		
		// The double is narrowed to float before sampling, because AnimationCurve.Evaluate takes a
		// float.
		var res = fireCurve.Evaluate((float) fire);
		
		if (BigFireGrid.debuginProfiling)
			UnityEngine.Profiling.Profiler.EndSample();
		
		return res;
	}

	public float EvaluateBurningOut(float fire)
	{
		if (BigFireGrid.debuginProfiling)
			UnityEngine.Profiling.Profiler.BeginSample("burningOutCurve.Evaluate");
		
		var res = burningOutCurve.Evaluate(fire);
		
		if (BigFireGrid.debuginProfiling)
			UnityEngine.Profiling.Profiler.EndSample();
		return res;
	}

	public float EvaluateBurnedout(float fire)
	{
		if (BigFireGrid.debuginProfiling)
			UnityEngine.Profiling.Profiler.BeginSample("burnedOutCurve.Evaluate");
		var res = burnedOutCurve.Evaluate(fire);
		
		if (BigFireGrid.debuginProfiling)
			UnityEngine.Profiling.Profiler.EndSample();
		return res;
	}

	/// <summary>
	/// Inputs outside the curve's key range follow its wrap mode, so rain beyond the last key gets
	/// whatever value that mode gives.
	/// </summary>
	public float EvaluateDecayRain(float rainMM)
	{
		if (BigFireGrid.debuginProfiling)
			UnityEngine.Profiling.Profiler.BeginSample("fireDecayOnRain.Evaluate");
		var res = fireDecayOnRain.Evaluate(rainMM);
		
		if (BigFireGrid.debuginProfiling)
			UnityEngine.Profiling.Profiler.EndSample();
		return res;
	}
	
	public float EvaluateDecayFuel(float fuelUnits)
	{
		if (BigFireGrid.debuginProfiling)
			UnityEngine.Profiling.Profiler.BeginSample("fireDecayOnFuel.Evaluate");
		var res = fireDecayOnFuel.Evaluate(fuelUnits);
		if (BigFireGrid.debuginProfiling)
			UnityEngine.Profiling.Profiler.EndSample();

		return res;
	}
}
}
