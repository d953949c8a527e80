/*
 * Sets up an AI car's visual model. Init moves visualPrefab's transform under this object, puts it
 * on the chosen layer, collects up to four wheel transforms by path into the base class's wheel
 * arrays, anchors the Joint at the front-left wheel and turns off every child trail renderer.
 * ToggleSuctionTrails turns those trails on or off, so Init must run first or trails is still
 * null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(Joint))]
public class AIVisual : TrafficVisual
{
	#region public members
	public GameObject visualPrefab;
	public String layerNameForVisual = "AI";

	#endregion

	#region private members

	private TrailRenderer[] trails;

	#endregion

	#region unity methods

	public void Init()
	{
		if (visualPrefab != null)
		{
			Transform transform_ = transform;
			// The prefab's own transform is re-parented; no copy is made here.
			Transform visualInstance = visualPrefab.transform;
			visualInstance.parent = transform_;
			visualInstance.localPosition = Vector3.zero;
			visualInstance.localRotation = Quaternion.identity;
			lwUtils.SetLayerRecursively(visualPrefab.transform, LayerMask.NameToLayer(layerNameForVisual));

			Joint joint_ = (Joint)GetComponent(typeof(Joint));

			List<Transform> frontWheels_ = new List<Transform>(2);

			Transform frontLeft = visualInstance.Find("Pivot_FL/avG");
			if (frontLeft)
				frontWheels_.Add(frontLeft);

			Transform frontRight = visualInstance.Find("Pivot_FR/avD");
			if (frontRight)
				frontWheels_.Add(frontRight);

			List<Transform> backWheels_ = new List<Transform>(2);

			Transform rearLeft = visualInstance.Find("Pivot_RL/arG");
			if (rearLeft)
				backWheels_.Add(rearLeft);

			Transform rearRight = visualInstance.Find("Pivot_RR/arD");
			if (rearRight)
				backWheels_.Add(rearRight);

			Vector3 v3Anchor = Vector3.zero;
			// The anchor keeps x at 0 and takes y and z from the front-left wheel.
			v3Anchor.y = frontLeft.transform.localPosition.y;
			v3Anchor.z = frontLeft.transform.localPosition.z;
			joint_.anchor = v3Anchor;

			frontWheels = frontWheels_.ToArray();
			backWheels = backWheels_.ToArray();

			trails = GetComponentsInChildren<TrailRenderer>();
			foreach (var trail in trails)
			{
				trail.enabled = false;
			}
		}
	}

	// Activate and deactivate suction trails for the AI trucks
	public void ToggleSuctionTrails(Boolean bShow)
	{
		// Sets every trail collected in Init to the requested state.
		if (bShow)
		{
			foreach (TrailRenderer trail in trails)
			{
				trail.enabled = true;
			}
		}
		else
		{
			foreach (TrailRenderer trail in trails)
			{
				trail.enabled = false;
			}
		}
	}

	System.Collections.IEnumerator SuctionTrails()
	{
		yield return null;
	}
	#endregion
}
