/*
 * Holds references to a button, a lock sprite and a text.
 */
using UnityEngine;

public class LockDollar : MonoBehaviour {
	public UIButton m_Dollar;
	public PackedSprite m_Lock;
	public SpriteText m_spTextDollar;
}
