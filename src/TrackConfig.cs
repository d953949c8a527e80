/*
 * Declares the Environment values and a component that holds serialized per-track scene settings:
 * the track asset, decor transforms with split indices, skybox, fog, ambient light, main light,
 * finish position, glow and contrast values, and environment.
 */
using UnityEngine;

public enum Environment
{
	Beach,
	Seaport,
	City,
	Desert,
	DarkCity,
	Country,
	Mountain
};

[AddComponentMenu("Crazy Cars/Track Config")]
public class TrackConfig : MonoBehaviour {

	public TrackData TrackAsset;


	public Transform Decor1; 
	public Transform Decor2; 
	
	public int Decor1SplitIndex = 76; 
	public int Decor2SplitIndex = 6; 

	public Material SkyBox; 
	public Color fogColor = Color.gray; 
	public FogMode fogMode = FogMode.ExponentialSquared; 
	public float fogDensity = 0.001f;
	public float fogStartDistance = 500f; 
	public float fogEndDistance = 2000f;
	public Color ambientLight = new Color(0.4f, 0.4f, 0.4f); 


	// Light source used for car lighting
	public GameObject MainLight;


	// Point in the track where the finish line is
	public int finishSegmentIndex;
	/// <summary>
	/// The finish position is a pair: finishSegmentIndex together with this control point index.
	/// </summary>
	public int finishControlPointIndex;

	public float glowIntensity;
	public Color glowTint;
	public float contrastLimitMin;
	public float contrastLimitMax;

	public Environment environment = Environment.Beach;

	public bool flareLayer;
};
