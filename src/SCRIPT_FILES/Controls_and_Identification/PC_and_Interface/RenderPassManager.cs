/*
 * Holds references to seven custom pass volumes and lets other code change settings on single
 * passes inside them. The volumes are handed out as plain Objects. Callers pass one back together
 * with a pass index, and each setter casts it to CustomPassVolume and maps the caller's enum onto
 * the matching HDRP value. The static instance is assigned in Start, so it is null until Start has
 * run.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace JalroRen.Graphics.Common
{
	public class RenderPassManager : MonoBehaviour
	{
		[SerializeField] private CustomPassVolume blurPass;
		[SerializeField] private CustomPassVolume weatherPass;
		[SerializeField] private CustomPassVolume transparencyPass;
		[SerializeField] private CustomPassVolume volumetricsPass;
		[SerializeField] private CustomPassVolume backfaceDepthPass;
		[SerializeField] private CustomPassVolume terrainPass;
		[SerializeField] private CustomPassVolume interactivePass;

		public static RenderPassManager instance;

		/// <summary>
		/// Typed as Object; the setters below cast it back to CustomPassVolume with as.
		/// </summary>
		public Object BlurPass
		{
			get { return blurPass; }
		}
		public Object WeatherPass
		{
			get { return weatherPass; }
		}
		public Object TransparencyPass
		{
			get { return transparencyPass; }
		}
		public Object VolumetricsPass
		{
			get { return volumetricsPass; }
		}
		public Object BackfaceDepthPass
		{
			get { return backfaceDepthPass; }
		}
		public Object TerrainPass
		{
			get { return terrainPass; }
		}
		public Object InteractivePass
		{
			get { return interactivePass; }
		}

		private void Start()
		{
			instance = this;
		}

		/// <summary>
		/// passID indexes the volume's customPasses list. A TargetBuffer value outside the three
		/// handled cases leaves the pass's target depth buffer unchanged.
		/// </summary>
		public void SetTargetDepthBuffer(Object volume, int passID, TargetBuffer target)
		{
			CustomPassVolume passVolume = volume as CustomPassVolume;
			switch (target)
			{
				case TargetBuffer.None:
					passVolume.customPasses[passID].targetDepthBuffer = CustomPass.TargetBuffer.None;
					break;
				case TargetBuffer.Camera:
					passVolume.customPasses[passID].targetDepthBuffer = CustomPass.TargetBuffer.Camera;
					break;
				case TargetBuffer.Custom:
					passVolume.customPasses[passID].targetDepthBuffer = CustomPass.TargetBuffer.Custom;
					break;
			}
		}

		/// <summary>
		/// Only a DrawRenderersCustomPass has a depth compare function, so for any other pass type
		/// this prints a message and changes nothing. Each DepthTest value maps to the
		/// CompareFunction of the same name, and any unlisted value leaves the setting as it was.
		/// </summary>
		public void SetDepthTestOverride(Object volume, int passID, DepthTest targetDepth)
		{
			CustomPassVolume passVolume = volume as CustomPassVolume;
			DrawRenderersCustomPass drawPass;
			if (passVolume.customPasses[passID] is DrawRenderersCustomPass)
			{
				drawPass = passVolume.customPasses[passID] as DrawRenderersCustomPass;
			}
			else
			{
				print("Wrong Volume type!");
				return;
			}

			switch (targetDepth)
			{
				case DepthTest.Disabled:
					drawPass.depthCompareFunction = CompareFunction.Disabled;
					break;
				case DepthTest.Never:
					drawPass.depthCompareFunction = CompareFunction.Never;
					break;
				case DepthTest.Less:
					drawPass.depthCompareFunction = CompareFunction.Less;
					break;
				case DepthTest.Equal:
					drawPass.depthCompareFunction = CompareFunction.Equal;
					break;
				case DepthTest.LessEqual:
					drawPass.depthCompareFunction = CompareFunction.LessEqual;
					break;
				case DepthTest.Greater:
					drawPass.depthCompareFunction = CompareFunction.Greater;
					break;
				case DepthTest.NotEqual:
					drawPass.depthCompareFunction = CompareFunction.NotEqual;
					break;
				case DepthTest.GreaterEqual:
					drawPass.depthCompareFunction = CompareFunction.GreaterEqual;
					break;
				case DepthTest.Always:
					drawPass.depthCompareFunction = CompareFunction.Always;
					break;
			}
		}
	}
}
