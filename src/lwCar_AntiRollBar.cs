using UnityEngine;

/// <summary>
/// Anti-roll bar between the left and right wheels of an axle: pushes the more compressed side
/// up and the other down, in proportion to the difference of their suspension extensions.
/// </summary>
public class lwCar_AntiRollBar : MonoBehaviour
{
	public lwCar_Wheel WheelL;
	public lwCar_Wheel WheelR;

	// Bar stiffness as an acceleration (m/s²) per unit of extension difference.
	public float AntiRoll = 8f;

	private Rigidbody m_Body;
	private float m_fExtensionL = 1f;
	private float m_fExtensionR = 1f;

	/// <summary>
	/// Extension of the left wheel: 1 off the ground, below 1 when its suspension is compressed.
	/// </summary>
	public float getExtensionL()
	{
		return m_fExtensionL;
	}

	public float getExtensionR()
	{
		return m_fExtensionR;
	}

	/// <summary>
	/// Load carried by the bar: the mean compression of its two wheels, 0 when both hang free.
	/// </summary>
	public float getAntiRollRatio()
	{
		return ((1f - m_fExtensionL) + (1f - m_fExtensionR)) * 0.5f;
	}

	private void FixedUpdate()
	{
		if (WheelL == null || WheelR == null)
		{
			return;
		}
		if (m_Body == null)
		{
			for (Transform t = transform; t != null && m_Body == null; t = t.parent)
			{
				m_Body = t.GetComponent<Rigidbody>();
			}
			if (m_Body == null)
			{
				return;
			}
		}

		m_fExtensionL = WheelL.getExtension();
		m_fExtensionR = WheelR.getExtension();

		float fForce = (m_fExtensionL - m_fExtensionR) * AntiRoll * m_Body.mass;
		if (m_fExtensionL < 1f)
		{
			Transform tl = WheelL.transform;
			m_Body.AddForceAtPosition(tl.up * -fForce, tl.position);
		}
		if (m_fExtensionR < 1f)
		{
			Transform tr = WheelR.transform;
			m_Body.AddForceAtPosition(tr.up * fForce, tr.position);
		}
	}
}
