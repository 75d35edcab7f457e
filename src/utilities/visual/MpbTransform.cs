using com.drarezo.operator112.utils;
using UnityEngine;

namespace com.drarezo.utilities.visual
{
	/// <summary>
	/// Shader values of one map cell layer: the cell and its eight neighbours, laid out as
	/// ShaderUtils writes them. Callers set targetValues; each frame currentValues move towards
	/// them and the values that moved are handed to this object's renderer. A value closer to its
	/// target than epsilonStopSetMaterial jumps onto it, and a value at its target is not set again.
	/// Childs are the layers on the direct children, in child order.
	/// </summary>
	public class MpbTransform : MonoBehaviour
	{
		/// <summary>
		/// Share of the remaining distance covered per second of unscaled time.
		/// </summary>
		private const float APPROACH_PER_SECOND = 4f;

		public static float epsilonStopSetMaterial = 0.001f;

		public float[] currentValues = new float[9];

		public float[] targetValues = new float[9];

		public bool[] change = new bool[9];

		public MpbTransform[] Childs = new MpbTransform[0];

		protected MaterialPropertyBlock mpb;

		private Renderer targetRenderer;

		/// <summary>
		/// Every direct child gets a layer of its own, added when it has none.
		/// </summary>
		protected void CollectChilds()
		{
			Childs = new MpbTransform[transform.childCount];
			for (int i = 0; i < Childs.Length; i++)
			{
				GameObject child = transform.GetChild(i).gameObject;
				MpbTransform layer = child.GetComponent<MpbTransform>();
				Childs[i] = layer != null ? layer : child.AddComponent<MpbTransform>();
			}
		}

		protected virtual void Update()
		{
			bool changed = false;
			float step = Mathf.Clamp01(Time.unscaledDeltaTime * APPROACH_PER_SECOND);
			for (int i = 0; i < currentValues.Length; i++)
			{
				float target = targetValues[i];
				change[i] = currentValues[i] != target;
				if (change[i])
				{
					float next = Mathf.Lerp(currentValues[i], target, step);
					currentValues[i] = Mathf.Abs(target - next) <= epsilonStopSetMaterial ? target : next;
					changed = true;
				}
			}
			if (!changed)
			{
				return;
			}
			if (targetRenderer == null)
			{
				targetRenderer = GetComponent<Renderer>();
				if (targetRenderer == null)
				{
					return;
				}
			}
			if (mpb == null)
			{
				mpb = new MaterialPropertyBlock();
			}
			targetRenderer.GetPropertyBlock(mpb);
			ShaderUtils.SetMaterialPropsInTiledShader(currentValues, mpb, change);
			targetRenderer.SetPropertyBlock(mpb);
		}
	}
}
