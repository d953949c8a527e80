// Stand-in for SpriteManager 2's Sprite (the logo sprites), written for this game's scripts.
public class Sprite : SpriteRoot
{
}
