// Stand-in for EZGUI's IUIObject and EZValueChangedDelegate, written for this game's scripts.
// The game only receives an IUIObject in its callbacks and casts it to UIButton, UISlider or UIActionBtn.
public interface IUIObject
{
}

public delegate void EZValueChangedDelegate(IUIObject obj);
