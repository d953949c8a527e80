/// <summary>
/// A parameterless, void callback type, so its handlers receive no event data.
/// </summary>
public delegate void LanguageChangedDelegate();
