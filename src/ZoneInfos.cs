using UnityEngine;

public class ZoneInfos : MonoBehaviour 
{
	[HideInInspector] public GameObject[]	m_goLodArray;						//GOs to activate at each lod level
	/// <summary>
	/// Offset from the root object's position, not from this object's own position.
	/// </summary>
	public Vector3							m_v3Center = Vector3.zero;			//offset center
	public float							m_fRadius = 100f;					//world slice radius
	public bool								m_bShowZone = true;					//say whether or not the zone is drawn in editor
	public bool								m_bIsVisible = true;				//at runtime : say whether or not the zone is drawn
	public bool								m_bWireSphere = true;				//whether we draw a wired sphere or a plain one

	//draws the slice zone in editor
    void OnDrawGizmos()             
	{
		// In the editor m_bShowZone decides; while playing only m_bIsVisible does, so each flag
		// hides the sphere independently.
		if((!Application.isPlaying && m_bShowZone) || (Application.isPlaying && m_bIsVisible))
		{
			//set color in yellow
			Gizmos.color = Color.yellow;
			//get center
			Vector3 position = m_v3Center + transform.root.position;

			//draw the sphere
			if(m_bWireSphere)
			{
				//wired sphere
				Gizmos.DrawWireSphere (position, m_fRadius);
			}
			else
			{
				//plain sphere
				Gizmos.DrawSphere(position, m_fRadius);
			}
		}
	}
}
