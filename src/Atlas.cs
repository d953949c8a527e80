/*
 * Groups materials that share shader, colour, texture scale and offset into one atlas of up to
 * four textures. It then points renderers at a single generated material and squeezes their UVs
 * into quadrants. AddMaterial is called once per renderer submesh: it records each distinct
 * texture as an atlas part from 0 to 3, and records each submesh in m_MeshInfoList through
 * AddMesh. m_NewTextureOfAtlas has to be filled with the combined image before ApplyNewMaterial
 * runs. ApplyNewMaterial swaps the materials and calls RecomputeUV for each recorded submesh,
 * which halves its UVs and shifts them into the quadrant of its part.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Atlas
{
    /// <summary>
    /// Reference properties taken from the first accepted material; every later material must match
    /// all four to join this atlas.
    /// </summary>
    public Shader m_shaderAtlas;
    public Color m_colorAtlas;
    public Vector2 m_v2ScaleTexAtlas;
    public Vector2 m_v2OffsetTexAtlas;
    /// <summary>
    /// m_TextureAtlas and m_MaterialBeforeAtlas are parallel lists: index i of each is atlas part
    /// i, and m_nMaterialCount equals their length.
    /// </summary>
    public List<Texture> m_TextureAtlas = new List<Texture>();
    public List<Material> m_MaterialBeforeAtlas = new List<Material>();
    public List<MeshInfo> m_MeshInfoList = new List<MeshInfo>();
    public Material m_NewMaterialOfAtlas;
    public Texture2D m_NewTextureOfAtlas;
    public int m_nMaterialCount = 0;
    public int m_nNumAtlas;
    /// <summary>
    /// Only reported in the warning ApplyNewMaterial logs when no atlas texture was supplied.
    /// </summary>
    public string m_pathPics;

    /// <summary>
    /// One submesh to redirect to the atlas; m_nAtlasPart selects the quadrant that RecomputeUV
    /// maps its UVs into.
    /// </summary>
    public struct MeshInfo
    {
        public MeshFilter m_Mesh;
        public int m_SubMeshIdx;
        public int m_nAtlasPart;
    }

    public Atlas( int nNumAt )
    {
        m_nNumAtlas = nNumAt;
    }
    
    /// <summary>
    /// Returns false only when the material differs from the reference properties or four textures
    /// are already stored. True means handled, which also covers submeshes skipped without being
    /// recorded (UVs above 1, no main texture, no _Color).
    /// </summary>
    public bool AddMaterial(Material MaterialsMe, MeshFilter MeshMat, int nSubMeshIdx)
    {
		// Strip indices are tried first and plain triangle indices are used when the strip is
		// empty, the same lookup RecomputeUV performs.
		int[] triangles = MeshMat.sharedMesh.GetTriangleStrip(nSubMeshIdx);
		if (triangles.Length == 0)
		{
			triangles = MeshMat.sharedMesh.GetTriangles(nSubMeshIdx);
		}
        if (triangles != null && triangles.Length > 0)
        {
            for (int nItIndex = 0; nItIndex < triangles.Length; ++nItIndex)
            {
                int nV1Idx = triangles[nItIndex];
                Vector2 V1 = MeshMat.mesh.uv[nV1Idx];

                // After halving, a coordinate above 1 would spill past its 0.5-wide quadrant into
                // a neighbour, so such submeshes are left out of the atlas.
                if (V1.x > 1f || V1.y > 1f)
                {
                    return true;
                }
            }
        }


        if (MaterialsMe.mainTexture == null)
        {
            Debug.Log("No main texture for " + MaterialsMe.name + " !!!");
            return true;
        }

        

        if (!MaterialsMe.HasProperty("_Color"))
        {
            
            Debug.Log("No main color for " + MaterialsMe.name + " !!!");
            return true;
        }


        // The first accepted material fixes the reference properties and serves as the template
        // for the generated material.
        if (m_nMaterialCount == 0)
        {
            m_shaderAtlas = MaterialsMe.shader;
            m_colorAtlas = MaterialsMe.color;
            m_v2ScaleTexAtlas = MaterialsMe.mainTextureScale;
            m_v2OffsetTexAtlas = MaterialsMe.mainTextureOffset;
            m_NewMaterialOfAtlas = new Material(MaterialsMe);
            m_NewMaterialOfAtlas.name = "GeneratedMatAtlas" + m_nNumAtlas;
            m_NewMaterialOfAtlas.color = m_colorAtlas;
            m_NewMaterialOfAtlas.mainTextureScale = m_v2ScaleTexAtlas;
            m_NewMaterialOfAtlas.mainTextureOffset = m_v2OffsetTexAtlas;
         }
        else
        {
            if (MaterialsMe.shader != m_shaderAtlas)
            {
                return false;
            }

            if (MaterialsMe.color != m_colorAtlas)
            {
                return false;
            }

            if (MaterialsMe.mainTextureScale != m_v2ScaleTexAtlas)
            {
                return false;
            }

            if (MaterialsMe.mainTextureOffset != m_v2OffsetTexAtlas)
            {
                return false;
            }

            // A submesh whose material, or just its main texture, is already stored reuses that
            // atlas part instead of taking a new quadrant.
            for (int nMatCount = 0; nMatCount < m_MaterialBeforeAtlas.Count; ++nMatCount)
            {
                Material MatOfAtlasBuild = m_MaterialBeforeAtlas[nMatCount];
                if (MaterialsMe == MatOfAtlasBuild  ||
                    (MaterialsMe.mainTexture == MatOfAtlasBuild.mainTexture ))
                {
                    AddMesh( MeshMat, nSubMeshIdx,  nMatCount );
                    return true;
                }
            }

            // Parts 0 to 3 are taken once the count reaches 4, so a fifth distinct texture is
            // refused.
            if (m_nMaterialCount > 3)
            {
                return false;
            }
        }


        // The new part index is the current count; for example, the third distinct texture gets
        // part 2, offset (0, 0.5).
        m_TextureAtlas.Add(MaterialsMe.mainTexture);
        m_MaterialBeforeAtlas.Add(MaterialsMe);
        AddMesh(MeshMat, nSubMeshIdx, m_nMaterialCount);

        m_nMaterialCount++;
        return true;
    }

    public void DebugPrint()
    {
        Debug.Log("----------------------------------------------------------");

        Debug.Log("New material : " + m_NewMaterialOfAtlas.name);

        Debug.Log("shader " + m_shaderAtlas.name);

        foreach (Material MaterialBefore in m_MaterialBeforeAtlas)
        {
            Debug.Log("Material : " + MaterialBefore.name);
           
        }

        foreach (MeshInfo MeshDebug in m_MeshInfoList)
        {
            Debug.Log("Mesh : " + MeshDebug.m_Mesh.mesh.name );
            Debug.Log("Submesh Index : " + MeshDebug.m_SubMeshIdx );
            Debug.Log("Atlas Part " + MeshDebug.m_nAtlasPart);
        }
    }

    /// <summary>
    /// Only records the submesh for ApplyNewMaterial; the mesh itself is not changed here.
    /// </summary>
    public void AddMesh(MeshFilter MeshMat, int nSubMeshIdx, int nAtlasPart)
    {
        MeshInfo MeshI;
        MeshI.m_Mesh = MeshMat;
        MeshI.m_SubMeshIdx = nSubMeshIdx;
        MeshI.m_nAtlasPart = nAtlasPart;
        m_MeshInfoList.Add(MeshI);
    }

    public void ApplyNewMaterial()
    {
        // With one or zero materials there is nothing to merge, so renderers are left untouched.
        if (m_nMaterialCount > 1)
        {
            if (m_NewTextureOfAtlas != null)
            {
                m_NewMaterialOfAtlas.mainTexture = m_NewTextureOfAtlas;
                // Shared meshes already remapped in the editor, each with its submesh.
                List<KeyValuePair<Mesh, int>> sharedDone = new List<KeyValuePair<Mesh, int>>();

                foreach (MeshInfo MeshD in m_MeshInfoList)
                {
                    // At runtime the renderer's own material and mesh instances are edited. In the
                    // editor the shared assets are edited, so several renderers can point at the
                    // same mesh.
                    if (Application.isPlaying)
                    {
                        Debug.Log(m_NewMaterialOfAtlas.name + " - mesh " + MeshD.m_Mesh.name + " - submesh " + MeshD.m_SubMeshIdx + " - part " + MeshD.m_nAtlasPart);

                        Material[] MaterialsArrayOnScene = MeshD.m_Mesh.renderer.materials;
                        MaterialsArrayOnScene[MeshD.m_SubMeshIdx] = m_NewMaterialOfAtlas;
                        MeshD.m_Mesh.renderer.materials = MaterialsArrayOnScene;

                        RecomputeUV(MeshD.m_Mesh.mesh, MeshD.m_SubMeshIdx, MeshD.m_nAtlasPart);
                    }
                    else
                    {
                        Material[] MaterialsArrayOnScene = MeshD.m_Mesh.renderer.sharedMaterials;
                        MaterialsArrayOnScene[MeshD.m_SubMeshIdx] = m_NewMaterialOfAtlas;
                        MeshD.m_Mesh.renderer.sharedMaterials = MaterialsArrayOnScene;

                        KeyValuePair<Mesh, int> shared = new KeyValuePair<Mesh, int>(MeshD.m_Mesh.sharedMesh, MeshD.m_SubMeshIdx);
                        // Remapping a shared mesh's submesh twice would halve its UVs twice, so
                        // each (mesh, submesh) pair is processed once.
                        if (!sharedDone.Contains(shared))
                        {
                            sharedDone.Add(shared);
                            RecomputeUV(MeshD.m_Mesh.sharedMesh, MeshD.m_SubMeshIdx, MeshD.m_nAtlasPart);
                        }
                    }

                }
            }
            else
            {
                Debug.LogWarning("New texture null " + m_pathPics);
            }
        }
    }




    /// <summary>
    /// Maps every UV the submesh uses to uv * 0.5 + offset. For example, (0.8, 0.4) in part 3
    /// becomes (0.4, 0.2) + (0.5, 0.5) = (0.9, 0.7).
    /// </summary>
    public void RecomputeUV(Mesh mesh, int nSubMesh, int nAtlasPart)
    {
        int[] triangles = mesh.GetTriangleStrip(nSubMesh);
        if (triangles.Length == 0)
        {
            triangles = mesh.GetTriangles(nSubMesh);
        }
        int nTriPointsToRead = triangles.Length;

        if (nTriPointsToRead > 0)
        {

            int nAllUv = mesh.uv.Length;
            Vector2[] v2UVs = new Vector2[nAllUv];
            // Marks vertices that are already remapped, since a vertex shared by several triangles
            // appears many times in the index list.
            bool[] bUsedAt = new bool[nAllUv];
            for (int i = 0; i < nAllUv; ++i)
            {
                v2UVs[i] = mesh.uv[i];
                bUsedAt[i] = false;
            }

            Vector2 v2AtlasOffSet = new Vector2(0f, 0f);
            // Parts 1, 2 and 3 shift right, up, or both by half; part 0 and any other value keep
            // the origin.
            switch (nAtlasPart)
            {
                case 0:
                default:
                    break;
                case 1:
                    v2AtlasOffSet.x = 0.5f;
                    break;
                case 2:
                    v2AtlasOffSet.y = 0.5f;
                    break;
                case 3:
                    v2AtlasOffSet.x = 0.5f;
                    v2AtlasOffSet.y = 0.5f;
                    break;
            }

            for (int i = 0; i < nTriPointsToRead; ++i)
            {
                int nV1Idx = triangles[i];

                if (bUsedAt[nV1Idx]) continue;

                v2UVs[nV1Idx] *= 0.5f;
                v2UVs[nV1Idx] += v2AtlasOffSet;
                bUsedAt[nV1Idx] = true;
            }


            // Vertices that this submesh does not reference keep their original UVs.
            mesh.uv = v2UVs;
            
        }
        else
        {
            Debug.LogWarning("UV Count at null !!!");
        }
    }


}
