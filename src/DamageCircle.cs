/*
 * Draws a circular sector that fills clockwise from the top as a ratio goes from 0 to 1. Start
 * builds a 16-triangle fan over 18 vertices, a centre and 17 rim points, all coloured m_FGColor
 * and sharing one UV taken from the background sprite. SetRatio stores a clamped ratio, and
 * UpdateMesh then moves the rim points.
 */
using UnityEngine;


[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class DamageCircle : MonoBehaviour
{

	private MeshFilter			m_MeshFilter;
	private MeshRenderer		m_MeshRenderer;
	private Mesh				m_Mesh;
	private Vector3[]			m_Vertices;
	private Vector2[]			m_UVs;
	private Color[]				m_Colors;
	private int[]				m_Triangles;

	public PackedSprite			m_BGSprite;
	public Color				m_FGColor = Color.red;
	private Material			m_Material;

	private float				m_FillRatio = 0.0f;

	// Use this for initialization
	void Start ()
	{
		m_MeshFilter = (MeshFilter)GetComponent(typeof(MeshFilter));
		m_MeshRenderer = (MeshRenderer)GetComponent(typeof(MeshRenderer));

		m_Mesh = new Mesh();
		m_Mesh.name = "DamageCircleMesh";

		m_Vertices = new Vector3[18];
		m_UVs = new Vector2[18];
		m_Colors = new Color[18];
		m_Triangles = new int[48];

		Vector2 UVZero = Vector2.zero;

		// Find the average uv of the frame used for the background
		if (m_BGSprite != null)
		{
			m_BGSprite.UpdateUVs();
			m_Material = m_BGSprite.GetComponent<MeshRenderer>().sharedMaterial;

			Vector2[] UVs = m_BGSprite.GetComponent<MeshFilter>().mesh.uv;
			int nbUVs = UVs.Length;

			// Average UVs;
			for (int i = 0; i < nbUVs; ++i)
			{
				UVZero += UVs[i];
			}

			UVZero /= nbUVs;
		}

		// Create triangles
		for (int i = 0; i < 16; ++i)
		{
			// Triangle i joins centre vertex 0 to rim vertices i+2 and i+1, so the 16 triangles
			// reach index 17; colour and UV slots 16 and 17 are filled after the loop.
			m_Triangles[3 * i] = 0;
			m_Triangles[3 * i + 1] = i + 2;
			m_Triangles[3 * i + 2] = i + 1;

			m_Colors[i] = m_FGColor;
			m_UVs[i] = UVZero;
		}

		m_Colors[16] = m_FGColor;
		m_Colors[17] = m_FGColor;
		m_UVs[16] = UVZero;
		m_UVs[17] = UVZero;

		UpdateMesh();
	}

	// Update is called once per frame
	void Update ()
	{
	}

	public void SetRatio(float fRatio)
	{
		// Compares the unclamped argument with the stored ratio, so an unchanged value skips the
		// rebuild.
		if (!Mathf.Approximately(fRatio, m_FillRatio))
		{
			m_FillRatio = Mathf.Clamp01(fRatio);
			UpdateMesh();
		}
	}

	private void UpdateMesh()
	{
		// Each wedge spans ratio·π/8, which puts rim vertex 17 at 2π·ratio; at 0.5 it lands at π
		// and the fan covers a half disc of radius 1.
		float fAngle = m_FillRatio * Mathf.PI / 8.0f;

		m_Vertices[0] = Vector3.zero;
		for (int i = 1; i < 18; ++i)
		{
			float fDiv = fAngle * (i - 1);
			m_Vertices[i] = new Vector3(Mathf.Sin(fDiv), Mathf.Cos(fDiv), 0.0f);
		}

		m_Mesh.vertices = m_Vertices;
		m_Mesh.colors = m_Colors;
		m_Mesh.uv = m_UVs;
		m_Mesh.SetTriangles(m_Triangles, 0);
		m_Mesh.Optimize();
		m_MeshFilter.mesh = m_Mesh;
		m_MeshRenderer.material = m_Material;
	}
}
