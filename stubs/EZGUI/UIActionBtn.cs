// Stand-in for EZGUI's UIActionBtn (a UIButton that acts on a tap), written for this game's scripts.
public class UIActionBtn : UIButton
{
}
