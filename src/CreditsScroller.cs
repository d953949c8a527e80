using UnityEngine;
using System.Text;

public class CreditsScroller : MonoBehaviour {

	public delegate void CreditsFinishedDelegate();
	public event CreditsFinishedDelegate CreditsFinishedEvent;

	public SpriteText creditsText;
	public SpriteText copyrightsText;

	/// <summary>
	/// Start replaces this with minus Camera2D.s_Height, the camera's orthographic size.
	/// </summary>
	private float m_minY = -420;

	/// <summary>
	/// ParseFile sets this to the total text height minus m_minY.
	/// </summary>
	private float m_maxY;

	private bool m_bIsScrolling;

	private float m_fTimer;

	private float m_y;

    public float pixelPerSecond = 60;
	
	void Start ()
	{
		m_minY = -Camera2D.s_Height;
		ParseFile("Texts/Credits_UK");

		ResetY();
		
		creditsText.renderer.enabled = false;
		copyrightsText.renderer.enabled = false;
	}

	void OnDestroy()
	{
		
		creditsText = null;
		copyrightsText = null;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (m_bIsScrolling)
		{
			// The position comes from total elapsed time rather than per-frame steps: at 60 per
			// second, 5 s lifts the text 300 above m_minY.
			float running = Time.time - m_fTimer;
			float velocity = running * pixelPerSecond;
			float y = m_minY + velocity;
			
			if (y != m_y)
			{
				m_y = y;
				Vector3 pos = creditsText.gameObject.transform.localPosition;
				pos.y = m_y;
				creditsText.gameObject.transform.localPosition = pos;
				
				// For example, a total height of 1000 and s_Height 384 give m_minY -384 and m_maxY
				// 1384, which is reached after 1768/60 ≈ 29.5 s.
				if (m_y >= m_maxY)
				{
					StopScrolling();
					// The event is null when nothing has subscribed.
					if (CreditsFinishedEvent != null)
					{
						CreditsFinishedEvent();
					}
				}
			}
		}
	}

	public void StartScrolling()
	{
		creditsText.renderer.enabled = true;
		copyrightsText.renderer.enabled = true;
		m_bIsScrolling = true;
		
		m_fTimer = Time.time;
		
		ResetY();
	}

	public void StopScrolling()
	{
		creditsText.renderer.enabled = false;
		copyrightsText.renderer.enabled = false;
		m_bIsScrolling = false;
		
		ResetY();
	}


	/** Decode a file encoded with an ugly simple format where:
	 *  - '#' is at the start of a title
	 * Note that the specification says that Resources.Load forces the extension to
	 * lowercase. The use of lowercase extension is mandatory for all platforms.
	 * See http://docs.unity3d.com/Documentation/ScriptReference/Resources.Load.html
	 * @param sResourcePath path to a resource in Resources directory, without extension.
	 */
	private void ParseFile(string sResourcePath)
	{
		string sContent = string.Empty;

		TextAsset textAsset = Resources.Load(sResourcePath) as TextAsset;
		if (textAsset != null)
		{
			sContent = textAsset.ToString();
			textAsset = null;
		}

		if (string.IsNullOrEmpty(sContent))
		{
			Debug.LogError(sResourcePath + " is not a valid resource path!");
			return;
		}

		// Drops a leading byte-order mark so that a marker on the first line still matches.
		if (sContent[0] == '\uFEFF')
		{
			sContent = sContent.Substring(1);
		}
		string[] asFileLines = sContent.Split('\n');

        string[] asTitle = sContent.Split('=');

		StringBuilder creditsSB = new StringBuilder(sContent.Length - asTitle.Length);
        StringBuilder copyrightsSB = new StringBuilder(asTitle.Length);

		for( int i = 0 ; i < asFileLines.Length ; ++i )
		{
			if (asFileLines[i].Length == 0)
			{
				creditsSB.Append('\n');
			}
			else if (asFileLines[i][0] == '#')
			{
				creditsSB.Append(new Color(1.0f, 0.4f, 0.1f)).Append(asFileLines[i].Substring(1)).Append(Color.white).Append('\n');
			}
            else if (asFileLines[i][0] == '%')
            {
                creditsSB.Append(new Color(0.0f, 1.0f, 1.0f)).Append(asFileLines[i].Substring(1)).Append(Color.white).Append('\n');
            }
            else if (asFileLines[i][0] == '=')
            {
                copyrightsSB.Append(Color.white).Append(asFileLines[i].Substring(1)).Append(Color.white).Append('\n');
            }
			else
			{
				creditsSB.Append(asFileLines[i]).Append('\n');
			}
		}

		creditsText.Text = creditsSB.ToString();
        copyrightsText.Text = copyrightsSB.ToString();
	

		float creditsHeight = creditsText.LineSpan * creditsText.GetDisplayLineCount();
		copyrightsText.transform.localPosition = Vector3.down * creditsHeight;
		creditsHeight += copyrightsText.LineSpan * copyrightsText.GetDisplayLineCount();


		m_maxY = creditsHeight - m_minY;
	}

	private void ResetY()
	{
		m_y = m_minY;

		Vector3 pos = creditsText.gameObject.transform.localPosition;
        pos.y = m_y;
        creditsText.gameObject.transform.localPosition = pos;
	}
}
