using UnityEngine;

public class VolcanoSmoke : MonoBehaviour 
{
	//particle emitter
	public ParticleEmitter					volcanoEmitter;
	//Define the minimum quality level for the particle to emit
	public CZC_QualityLevel					minQuality = CZC_QualityLevel.Good;

	/// <summary>
	/// Runs once at start: emission stays off below minQuality's index, and later quality changes
	/// do not turn it back on.
	/// </summary>
	private void Start() 
	{
		//if we're in too low quality level
		if (volcanoEmitter && QualitySettings.GetQualityLevel() < (int)minQuality)
		{
			//desactivate emission
			volcanoEmitter.emit = false;	
		}
	}

	private void OnDestroy()
	{
		volcanoEmitter = null;
	}
}
