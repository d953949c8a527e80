/*
 * Component that also runs in edit mode and requires a TrackConfig on the same object. It holds
 * the road segment list, the track asset, and generation settings: wall height, distance step,
 * subdivision and strip counts, texture repeats and slide height.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(TrackConfig))]
[AddComponentMenu("Crazy Cars/Road/Track Generator")]
public class TrackGenerator : MonoBehaviour 
{
	public List<RoadSegment> roadSegments = new List<RoadSegment>();

	public TrackData trackData;
	public bool autoGenerate;
	public float defaultWallHeight = 100.0f;
	public bool ForceCeilingHeightOutsideTunnel = false;
	public float distanceDelta = 100.0f;
	public int subdivisionCount = 4;
	public int stripWidthCount = 6;
	public float textureRepeatU = 3;
	public int textureRepeatV = 100;
	public float slideHeight = 1;
}
