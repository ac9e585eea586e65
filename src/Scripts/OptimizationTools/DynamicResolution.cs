using UnityEngine;


namespace JalroRen.Graphics.Optimization
{
public class DynamicResolutionSolver
{
	/// <summary>
	/// How much do we want the scaler changes. Larger number = larger trends.
	/// It's how much we are going to add/subtract from the current scaleFactor [0.0, 1.0]
	/// </summary>
	public float FractionDeltaStep { get; private set; } = 0.1f;
	/// <summary>
	/// How fast do we want the framerate to be
	/// </summary>
	public int TargetTiming { get; private set; } = 60; 

	/// <summary>
	/// default value [0.0, 1.0]
	/// </summary>
	private float currentScale = 1.0f; 

	/// <summary>
	/// -1.0 scaling down, 1.0 scaling up.
	/// </summary>
	private float directionOfChange = -1.0f; 

	private uint m_frameCount;
	private const uint kNumFrameTimings = 2;
 
	//Array of FrameTiming objects.
	private FrameTiming[] frameTimings = new FrameTiming[3]; 
	
	public DynamicResolutionSolver() { }
	public DynamicResolutionSolver( float fractDeltaStep, int targetMs ) 
	{
		FractionDeltaStep = fractDeltaStep;
		TargetTiming = targetMs;
	}
 
	public float SetDynamicResolutionScale()
	{
		// Compares whole frames per second against TargetTiming. Below it, the scale shrinks by
		// one step; otherwise it grows.
		bool isDipping = (int)(1f / Time.unscaledDeltaTime) < TargetTiming;
		directionOfChange = isDipping ? -1.0f : 1.0f;
		// For example, with a step of 0.1 and a 0.016 s frame, that is 62 fps, so a scale of 0.95
		// rises and is clamped at 1.
		currentScale = Mathf.Clamp01(currentScale + directionOfChange * FractionDeltaStep);
 
		if( (currentScale <= 0.0f && !isDipping) || (currentScale >= 1.0f && isDipping) )
		{
			directionOfChange *= -1.0f;
		}
 
		return Mathf.Clamp01(currentScale);
	}
}

}
