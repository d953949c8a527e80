using UnityEngine;

/// <summary>
/// Trigger on the finish line prefab. A car entering it is reported to the registered delegate
/// with its race id: 0 for the player, AIBrain.ID for an AI.
/// </summary>
public class FinishLineTrigger : MonoBehaviour
{
	public delegate void OnFinishLineDelegate(int nCarId);

	private static OnFinishLineDelegate s_OnFinishLine;

	public static void SetOnFinishLineDelegate(OnFinishLineDelegate onFinishLine)
	{
		s_OnFinishLine = onFinishLine;
	}

	private void OnTriggerEnter(Collider other)
	{
		GameState gameState = GameSingleton.Instance.gameState;
		if (s_OnFinishLine == null || gameState == null || gameState.phase != GameState.Phase.Racing)
		{
			return;
		}

		int nCarId = GetCarId(gameState, other.transform);
		if (nCarId >= 0)
		{
			s_OnFinishLine(nCarId);
		}
	}

	private void OnDestroy()
	{
		s_OnFinishLine = null;
	}

	/// <summary>
	/// Race id of the car owning the transform, or -1 when it belongs to no racing car.
	/// </summary>
	private static int GetCarId(GameState gameState, Transform tr)
	{
		if (gameState.playerObj != null && IsInside(tr, gameState.playerObj.transform))
		{
			return 0;
		}
		if (gameState.AIs != null)
		{
			foreach (AIBrain ai in gameState.AIs)
			{
				if (ai == null) continue;
				if (IsInside(tr, ai.transform) ||
					(ai.Steering != null && ai.Steering.visual != null && IsInside(tr, ai.Steering.visual.transform)))
				{
					return ai.ID;
				}
			}
		}
		return -1;
	}

	private static bool IsInside(Transform tr, Transform root)
	{
		for (Transform t = tr; t != null; t = t.parent)
		{
			if (t == root) return true;
		}
		return false;
	}
}
