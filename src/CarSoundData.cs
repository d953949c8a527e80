using System;

/// <summary>
/// Engine sound tuning of one car: gear boundaries as fractions of the boost top speed, pitch
/// ranges and the volume mix of the low/medium/high motor loops.
/// </summary>
[Serializable]
public class CarSoundData
{
	public float[] fSpeedCoefArray = new float[] { 0.15f, 0.3f, 0.45f, 0.6f, 0.8f, 1f };

	public float fAddedPitchMin = 0.05f;
	public float fAddedPitchMax = 0.1f;
	public float fPitchBaseMin = 0.6f;
	public float fPitchBaseMax = 1.2f;

	public float fVolumeRatioLow1 = 1f;
	public float fVolumeRatioLow2 = 0.3f;
	public float fVolumeRatioMid1 = 0.7f;
	public float fVolumeRatioMid2 = 0.7f;
	public float fVolumeRatioHigh1 = 0.3f;
	public float fVolumeRatioHigh2 = 1f;

	public float fMainVolume = 1f;
}
