// Stand-in for NGUI's UITiledSprite: a UISprite (frameID, MarkAsChanged) drawn as tiles, which nothing here draws.
public class UITiledSprite : UISprite
{
}
