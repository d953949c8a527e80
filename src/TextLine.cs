using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class TextLine : MonoBehaviour {
	private SpriteText m_Text;
	private string m_sInitialText = string.Empty;
	private float m_fScreenWidth;
	private float m_fTextLength;
	private float m_fScrollTime;
	private Vector3 m_v3LocalPos;

	public float m_fMargin = 30.0f;
	public float m_ScrollAmplifier = 2.7f;
	public float m_fWidthMax;
	
	// Use this for initialization
	void Start () {
		m_Text = GetComponent<SpriteText>();
		m_sInitialText = m_Text.text;
		m_fScreenWidth = Screen.width;
		m_fTextLength = m_Text.GetWidth(m_sInitialText);
		m_v3LocalPos = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
		// Compute the cos used for scrolling
		float fCos = - Mathf.Cos(m_fScrollTime * 0.5f);
		
		// Always show the end of the text
		if(m_fMargin < 0.0f)
		{
			if(m_fWidthMax < m_fTextLength)
			{
				// Grows from 0 to the overflow plus 2 as fCos goes from -1 to 1, e.g. text 300
				// wide in 200 gives 0 to 102.
				float fScrollWidth = (fCos * 0.5f + 0.5f) * (m_fTextLength - m_fWidthMax + 2.0f);
				
				// Find the prefix that we need to hide
				string hiddenPrefix;
				int i = 0;
				hiddenPrefix = m_sInitialText.Substring(0, i + 1);
				// Stops at the first character whose prefix reaches fScrollWidth; the shown text
				// then starts at that character.
				while(m_Text.GetWidth(hiddenPrefix) < fScrollWidth)
				{
					++i;
					hiddenPrefix = m_sInitialText.Substring(0, i + 1);
				}
				
				hiddenPrefix = m_sInitialText.Substring(i);
				
				// Find the most suffix that we can add while staying under m_fWidthMax
				while(m_Text.GetWidth(hiddenPrefix) > (m_fWidthMax + 4.0f))
				{
					hiddenPrefix = m_sInitialText.Substring(i, hiddenPrefix.Length - 1);
				}	
				
				m_Text.Text = hiddenPrefix;
			}
		}
		else
		{
			// Scroll if the text is bigger than the screen
			m_v3LocalPos = transform.localPosition;
			// Text narrower than the screen stays at x 0; otherwise it swings by half its overflow
			// plus margins, e.g. screen 1024, text 1200, margin 30 gives ±118.
			m_v3LocalPos.x = (m_fTextLength < m_fScreenWidth) ? 0.0f : fCos * (m_fScreenWidth * 0.5f - (m_fTextLength + 2 * m_fMargin) * 0.5f);
			transform.localPosition = m_v3LocalPos;
		}
		
		m_fScrollTime += Time.deltaTime * m_ScrollAmplifier;
	}
	
	public void SetText(string text) {
		// Restarts the scroll phase so new text begins at fCos = -1; the screen width read in
		// Start is kept.
		m_fScrollTime = 0;
		m_sInitialText = text;
		m_Text.Text = text;
		m_fTextLength = m_Text.GetWidth(m_Text.Text);
	}
	
	public SpriteText GetSpriteText() {
		return m_Text;
	}
}
