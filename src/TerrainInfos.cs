/*
 * Culls terrain zones by their distance from a camera, switching the renderers of each zone on or
 * off. Init gathers the ZoneInfos components from children named with "Zone_" under two decor
 * roots, hides every zone at once, then shows each zone again through the gradual path.
 * StartCulling must be called before Update begins checking zones. Each check covers five zone
 * slots in round-robin order, and ActivateZone only acts when a zone's cached state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TerrainInfos : MonoBehaviour {

	private ZoneInfos[] m_zoneInfosArray;
	private bool[] m_bIsActivatedArray;

	private Transform[] trans = new Transform[2];
	
	private Camera m_cam; 
	private bool m_bIsStart = false;
	private Transform m_tCamTrans;
	private int m_nCurrentZone = 0;

	public void StartCulling () {
		m_bIsStart = true;
	}
	
	// Update is called once per frame
	public void Update () 
	{
		if(m_bIsStart)
			DistanceBetweenCamAndMesh();
	}


	public void Init( Transform decor1, Transform decor2, Camera cam )
	{
		m_cam = cam;

		m_tCamTrans = m_cam.transform;
		trans[0] = decor1;
		trans[1] = decor2;

		int nNumChilds = decor1.GetChildCount() + decor2.GetChildCount();


		// The arrays are sized by the total child count, so slots past the last matched zone stay
		// null; every later lookup skips null entries.
		m_zoneInfosArray = new ZoneInfos[nNumChilds];
		m_bIsActivatedArray = new bool[nNumChilds];

		int nNumZones = 0;
		foreach( Transform t in trans)
		{
			foreach( Transform child in t)
			{
				if( child.name.Contains("Zone_") )
				{
					ZoneInfos zi = child.GetComponent<ZoneInfos>();
					if( zi != null )
					{
						m_zoneInfosArray[nNumZones++] = zi;
					}
				}
			}
		}

		for( int i=0; i<nNumZones; i++ )
		{
			// The flag is reset to false first so that the ActivateZone call below sees a change
			// and re-shows the zone.
			m_bIsActivatedArray[i] = false;
			SetActivateZone( i, false, false );
		}

		for( int i=0; i<nNumZones; i++ )
		{
			ActivateZone( i, true );
		}
		
	}


	public void ActivateZone( int nZone, bool bActivate )
	{
		if( m_bIsActivatedArray[nZone] != bActivate )
		{
			SetActivateZone( nZone, bActivate, bActivate );
			m_bIsActivatedArray[nZone] = bActivate;
		}
	}
	
	void SetActivateZone( int nZone, bool bActivate, bool bDelayed )
	{
		ZoneInfos zi = m_zoneInfosArray[nZone];

		if( zi != null )
		{
			zi.m_bIsVisible = bActivate;
			var childGameObject = zi.gameObject;
			
			var childTransform = childGameObject.transform;
			
			if( bDelayed )
			{
				StartCoroutine( SetRendererDelayed( childTransform, bActivate ) );
			}
			else
			{
				lwUtils.SetRendererRecursively(childTransform, bActivate);
			}
		}
	}

	public IEnumerator SetRendererDelayed( Transform t, bool bEnabled )
	{
		// The zone's own renderer switches at once; the child renderers follow one per frame.
		if( t.renderer != null )
		{
			t.renderer.enabled = bEnabled;
		}
		
		Renderer[] renderers = t.GetComponentsInChildren<Renderer>(true);
		ZoneInfos zi = t.GetComponent<ZoneInfos>();
		
		foreach(Renderer rd in renderers)
		{
			// Enables one renderer per frame, until the zone is set the other way.
			yield return null;
			if( zi != null && zi.m_bIsVisible != bEnabled )
				yield break;
			
			rd.enabled = bEnabled;
		}
	}
	
	public void DistanceBetweenCamAndMesh()
	{
		Vector3 camPos = m_tCamTrans.position;
		Vector3 camDir = m_tCamTrans.forward;
		float farClip = m_cam.farClipPlane;
		
		int nNumZones = m_zoneInfosArray.Length;
		int nStartZone = m_nCurrentZone;
		// Spreads the work over frames. With 12 slots and m_nCurrentZone at 10, this checks zones
		// 10, 11, 0, 1 and 2, and the next call starts at 2.
		int nEndZone = nStartZone + 5;

		m_nCurrentZone = nEndZone % nNumZones;

		for( int i=nStartZone; i<nEndZone; i++ )
		{
			int nZone = i % nNumZones;
			ZoneInfos zi = m_zoneInfosArray[nZone];
			
			if( zi != null )
			{
				float fMeshRadius = zi.m_fRadius;
				float fJudgeLengthInFront = farClip + fMeshRadius + 100;
				float fJudgeLengthInBack = fMeshRadius + 50;


				float fMeshRadiusSquare = fMeshRadius * fMeshRadius;
				float fJudgeLengthInBackSquare = fJudgeLengthInBack * fJudgeLengthInBack;
				float fJudgeLengthInFrontSquare = fJudgeLengthInFront * fJudgeLengthInFront;
				// vDist points from the zone center to the camera. When its dot product with the
				// camera's forward vector is positive, the zone lies behind the camera and stays
				// shown only within its radius plus 50. A zone in front stays shown up to the far
				// clip plus its radius plus 100. Squared lengths are compared, so no square root
				// is needed.
				Vector3 vDist = camPos - (zi.transform.root.position + zi.m_v3Center);

				if( zi.m_bShowZone )
				{
					float fDistanceSquare = vDist.sqrMagnitude;

					if( fDistanceSquare < fMeshRadiusSquare )
					{
						ActivateZone( nZone, true );
					}
					else
					{
						float fDot = Vector3.Dot( camDir, vDist );

						if( fDot > 0.0f )
						{
							if( fDistanceSquare > fJudgeLengthInBackSquare )
							{
								ActivateZone( nZone, false );
							}
							else
							{
								ActivateZone( nZone, true );
							}
						}
						else
						{
							if( fDistanceSquare < fJudgeLengthInFrontSquare )
							{
								ActivateZone( nZone, true );
							}
							else
							{
								ActivateZone( nZone, false );
							}
						}
					}
				}
				else
				{
					ActivateZone( nZone, false );
				}
			}
		}
	}
}
