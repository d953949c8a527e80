using UnityEngine;
using System.Collections;

/// <summary>
/// The player's cash in the menu, the twin of StarBar.
/// </summary>
public class MoneyBar : MonoBehaviour
{
    public SpriteText   m_Text;

    /// <summary>
    /// Refreshes the text as "$cash".
    /// </summary>
    public IEnumerator Show()
    {
        m_Text.Text = "$" + GameSingleton.Instance.context.GetPlayerCash();

        yield return null;
    }
}
