/*
 * Blurs the camera image over part of the screen while the info panel or the shop panel is open.
 * Awake subscribes to the ManagementController toggle events and OnDestroy unsubscribes them. Each
 * handler updates its own flag and calls SetScreenBlur. SetScreenBlur turns the two flags into a
 * start and end range between 0 and 1, publishes that range and the border as global shader
 * values, and decides whether OnRenderImage may skip the effect. When the effect is not skipped,
 * OnRenderImage runs the image through EffectMaterial Iterations times.
 */
using com.drarezo.operator112.gamelogic;
using UnityEngine;

namespace com.drarezo.operator112.animation
{
	[ExecuteInEditMode]
	public class CameraBlur : MonoBehaviour
	{
		public Material EffectMaterial;
		public int Iterations = 1;
		public float BlurBorder = 0.01f;

		public static int SCREEN_BLUR_START = Shader.PropertyToID("_ScreenBlurStart");
		public static int SCREEN_BLUR_END = Shader.PropertyToID("_ScreenBlurEnd");
		public static int SCREEN_BLUR_BORDER = Shader.PropertyToID("_ScreenBlurBorder");

		/// <summary>
		/// Set by the info toggle for any value other than NONE, and mapped to the 0 to 0.5 range
		/// in SetScreenBlur; rightToggled does the same for the shop and the 0.5 to 1 range.
		/// </summary>
		private bool leftToggled;
		private bool rightToggled;

		private bool skip;
		public void Awake()
		{
			ManagementController.ShopToggled += ToggleShop;
			ManagementController.InfoToggled += ToggleInfo;
		}

		public void OnDestroy()
		{
			ManagementController.ShopToggled -= ToggleShop;
			ManagementController.InfoToggled -= ToggleInfo;
		}


		private void ToggleInfo(InfoType infoType)
		{
			if(infoType == InfoType.NONE)
			{
				this.leftToggled = false;
			}
			else
			{
				this.leftToggled = true;
			}
			this.SetScreenBlur(this.leftToggled, this.rightToggled);
		}

		private void ToggleShop(ShopType shopType)
		{
			if(shopType == ShopType.NONE)
			{
				this.rightToggled = false;
			}
			else
			{
				this.rightToggled = true;
			}
			this.SetScreenBlur(this.leftToggled, this.rightToggled);
		}

		public void SetScreenBlur(bool left, bool right)
		{
			float start = 0.0f;
			float end = 0.0f;

			// Example: info open and shop closed gives start 0 and end 0.5; both open gives 0 to
			// 1.
			if (left && right)
			{
				start = 0.0f;
				end = 1.0f;
			}
			else if (left && !right)
			{
				start = 0.0f;
				end = 0.5f;
			}
			else if (!left && right)
			{
				start = 0.5f;
				end = 1.0f;
			}
			else if (!left && !right)
			{
				start = 0.0f;
				end = 0.0f;
			}

			// With both panels closed the range is empty, so the blur passes are skipped and the
			// image is only copied.
			this.skip = !left && !right;

			Shader.SetGlobalFloat(CameraBlur.SCREEN_BLUR_START, start);
            Shader.SetGlobalFloat(CameraBlur.SCREEN_BLUR_END, end);
            Shader.SetGlobalFloat(CameraBlur.SCREEN_BLUR_BORDER, this.BlurBorder);
		}

		private void OnRenderImage(RenderTexture src, RenderTexture dst)
		{
			if (this.skip == true)
			{
				Graphics.Blit(src, dst);
				return;
			}

			RenderTexture currentSrc = RenderTexture.GetTemporary(src.width, src.height);
			Graphics.Blit(src, currentSrc);

			// Each pass reads the previous result into a fresh temporary texture, and its input is
			// released right after, so only the final texture is left to release. With Iterations
			// 0 the image is copied through unchanged; with 3 it gets three material passes.
			for (int i = 0; i < this.Iterations; i++)
			{
				var currentDst = RenderTexture.GetTemporary(currentSrc.width, currentSrc.height);
				Graphics.Blit(currentSrc, currentDst, this.EffectMaterial);
				RenderTexture.ReleaseTemporary(currentSrc);
				currentSrc = currentDst;
			}

			Graphics.Blit(currentSrc, dst);
			RenderTexture.ReleaseTemporary(currentSrc);
		}
	}
}
