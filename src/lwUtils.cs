using UnityEngine;

public static class lwUtils
{
	//call SetResursively to change sub object layer
	static public void SetLayerRecursively( Transform t, int layer)
	{
		// Children are updated before their parent, and every object in the hierarchy, including t
		// itself, gets the layer.
		foreach( Transform child in t)
		{
			SetLayerRecursively( child, layer);
		}
		
		t.gameObject.layer = layer;
	}
	
	//call SetResursively to change sub object enabled state
	static public void SetRendererRecursively( Transform t, bool bEnabled)
	{
		foreach( Transform child in t)
		{
			SetRendererRecursively( child, bEnabled);
		}

		Renderer rdr = t.renderer;
		// Objects without a renderer are skipped, yet their children were already processed above.
		if(rdr != null)
		{
			rdr.enabled = bEnabled;
		}
	}
	
	//call SetResursively to change sub object lightmap static state
	static public void SetStaticRecursively( Transform t, bool bIsStatic)
	{
		foreach( Transform child in t)
		{
			SetStaticRecursively( child, bIsStatic);
		}	
		
		t.gameObject.isStatic = bIsStatic;
	}
}
