/*
 * Loads localized strings from semicolon-separated text assets in Resources and serves them by ID
 * for the current language. The lazily created singleton parses Texts/Langs for the language list
 * in Awake. It then builds one dictionary per language from every registered text file. Changing
 * language reparses everything, saves the index in PlayerPrefs and calls the subscribed delegates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Crazy Cars/Lang/Manager")]
public class lwLangManager : MonoBehaviour
{
	private static lwLangManager s_instance = null;
		
	private int 						m_nCurrentLanguage;

	private bool 						m_bIsInitialized;

	private List<string> 				m_langs;
	/// <summary>
	/// m_texts[i] maps a text ID to its string for language i, in the same order as m_langs.
	/// </summary>
	private List<Dictionary<string, string>> m_texts;
	/// <summary>
	/// Kept so that every full reparse also includes the files added through AddTextFile.
	/// </summary>
	private List<string>				m_textFiles = new List<string>();
		
	private LanguageChangedDelegate m_languageDelegate;
	
	public static lwLangManager GetInstance()
	{
		return Instance;
	}

	public static bool HasInstance
	{
		get { return s_instance != null; }
	}

	public bool IsInitialized
	{
		get { return m_bIsInitialized; }
	}

	public static lwLangManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("LangManager");
				// AddComponent runs Awake at once on the new active object, so the returned
				// instance has already parsed its dictionaries.
				s_instance = go.AddComponent<lwLangManager>();
				DontDestroyOnLoad(go);
			}
			return s_instance;
		}
	}
	
	void Awake()
	{
		// Retrieve the savedgame
		m_nCurrentLanguage	= PlayerPrefs.GetInt("Language", 0);
		
		InitalizeDictionaries();
	}

	void Start ()
	{
	}
	
	// Clean Memory.
	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
		m_languageDelegate = null;
	}
	
	void InitalizeDictionaries()
	{
		// The flag makes this a no-op once loaded. ChangeCurrentLanguage clears it first to force
		// fresh lists and a full reparse.
		if (m_bIsInitialized == false)
		{
			m_langs 	= new List<string>();
			m_texts 	= new List<Dictionary<string, string>>();

			// With no dictionary, ParseCSV appends the first column of each data line to m_langs,
			// which gives the language list and count.
			ParseCSV("Texts/Langs", 0, null);

			for (int i = 0; i < m_langs.Count; ++i)
			{
				m_texts.Add(new Dictionary<string, string>());
				foreach (string sFile in m_textFiles)
				{
					ParseCSV(sFile, i, m_texts[i]);
				}
			}

			m_bIsInitialized = true;

			// One-language mode forces the configured index. Otherwise the saved index is clamped
			// into range; for example, with 3 languages a saved 5 becomes 2.
			if(GameContext.s_bOneLanguageOnly)
				m_nCurrentLanguage = GameContext.s_nLanguageOnlyIndex;
			else
				m_nCurrentLanguage = Mathf.Max(0, Mathf.Min(m_nCurrentLanguage, m_langs.Count - 1));
		}
	}

	/// <summary>
	/// Adds a text table (a Resources path such as "Texts/Texts") to every language.
	/// </summary>
	public void AddTextFile(string sPath)
	{
		m_textFiles.Add(sPath);
		for (int i = 0; i < m_langs.Count; ++i)
		{
			ParseCSV(sPath, i, m_texts[i]);
		}
	}

	public int GetLanguageCount()
	{
		return m_langs.Count;
	}

	/// <summary>
	/// The code of language nId, as the first column of Texts/Langs gives it ("EN", "FR"...).
	/// </summary>
	public static string GetLanguageName(int nId)
	{
		return GetInstance().m_langs[nId];
	}

	void ParseCSV(string xmlPath, int nColumn, Dictionary<string, string> dictionnary)
	{
		string xmlString = null;

		//Extract XML
		TextAsset textAsset = Resources.Load(xmlPath) as TextAsset;
		if(textAsset != null) {
			xmlString = textAsset.ToString();
		}

		if(xmlString != null && xmlString != string.Empty) {
			// Detect weird file formating (fix for multi language support)
			if(xmlString[0].GetHashCode() == 0xFEFF) {
				xmlString = xmlString.Substring(1);
			}

			string[] stringSeparators = new string[] { "\n" };
			string[] lines = xmlString.Split(stringSeparators, StringSplitOptions.None);
			// Starting at 1 skips the header row. Lines without a ';', such as an empty trailing
			// line, are skipped below.
			for(int i = 1; i < lines.Length; i++)
			{
				// A literal backslash-n in the file becomes a real line break.
				string unescapedLine = lines[i].Replace("\\n", "\n");
				string[] csvLine = unescapedLine.Split(';');
				if(csvLine.Length > 1)
				{
					if(dictionnary != null) {
						// Language nColumn reads column nColumn + 1, because column 0 holds the
						// ID. For example, "str_x;Hello;Bonjour" gives "Bonjour" for language 1.
						// Dictionary.Add throws on a repeated ID, and a line with too few columns
						// throws IndexOutOfRangeException.
						dictionnary.Add(csvLine[0], csvLine[nColumn + 1]);
					} else {
						m_langs.Add(csvLine[0]);
					}
				}
			}
		} else {
			Debug.LogError(xmlPath +" is missing !");
		}
	}
	
	public string GetString (string sId)
	{
		if (m_texts == null)
		{
			InitalizeDictionaries();
		}

		string sResult = string.Empty;
		if (m_texts != null)
		{
			// On a miss, TryGetValue sets sResult to null, which the check below turns into an
			// empty string.
			m_texts[m_nCurrentLanguage].TryGetValue(sId, out sResult);
		}
		if (sResult == null)
		{
			return string.Empty;
		}
		return sResult;
	}

	public int GetCurrentLanguageIndex ()
	{
		return m_nCurrentLanguage;
	}
		
	public string GetCurrentLanguageName ()
	{
		return m_langs[m_nCurrentLanguage];
	}
		
	public void ChangeCurrentLanguage (bool bForward)
	{
		if (GameContext.s_bOneLanguageOnly == false)
		{
			if (bForward)
			{
				if (m_nCurrentLanguage + 1 < m_langs.Count)
				{
						m_nCurrentLanguage ++;
				}
				else
				{
						// Moving forward past the last language wraps to 0, and moving backward
						// from 0 wraps to the last.
						m_nCurrentLanguage = 0;
				}
			}
			else
			{
				if (m_nCurrentLanguage > 0)
				{
						m_nCurrentLanguage --;
				}
				else
				{
						m_nCurrentLanguage = m_langs.Count - 1;
				}
			}
			
			m_bIsInitialized = false;
			
			InitalizeDictionaries();
			
			if(m_languageDelegate!=null)
	            m_languageDelegate();
		}
		
		// The index is saved even when one-language mode skips the change.
		PlayerPrefs.SetInt("Language", m_nCurrentLanguage);
	}
	
	public void ChangeCurrentLanguage (int nId)
	{
		if (GameContext.s_bOneLanguageOnly == false)
		{
			// A value out of range is clamped by InitalizeDictionaries; for example, a negative
			// nId becomes 0.
			m_nCurrentLanguage 	= nId;
			m_bIsInitialized	= false;
			
			InitalizeDictionaries();
			
			if(m_languageDelegate!=null)
	            m_languageDelegate();
		}
		
		PlayerPrefs.SetInt("Language", m_nCurrentLanguage);
	}
		
	public void SetLanguageChangedDelegate(LanguageChangedDelegate del)
	{
	   // This replaces every subscriber, including the ones TranslationScript components added.
	   m_languageDelegate = del;
	}
	
    public void AddLanguageChangedDelegate(LanguageChangedDelegate del)
	{
	   m_languageDelegate += del;
	}
	
    public void RemoveLanguageChangedDelegate(LanguageChangedDelegate del)
	{
	    m_languageDelegate -= del;
	}
}
