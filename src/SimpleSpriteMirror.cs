/*
 * Mirrors a SimpleSprite's lowerLeftPixel and pixelDimensions on top of the base sprite state, so
 * that DidChange can detect edits. Both methods cast to SimpleSprite, so any other SpriteRoot
 * throws.
 */
using UnityEngine;

public class SimpleSpriteMirror : SpriteRootMirror
{
  public Vector2 lowerLeftPixel;
  public Vector2 pixelDimensions;

    public override void Mirror(SpriteRoot s)
    {
        base.Mirror(s);

        lowerLeftPixel = ((SimpleSprite)s).lowerLeftPixel;
        pixelDimensions = ((SimpleSprite)s).pixelDimensions;
    }

    public override bool DidChange(SpriteRoot s)
    {
        if (base.DidChange(s)) return true;

      // A change in either pixel value clears the sprite's uvsInitialized flag before reporting
      // the change.
      if (((SimpleSprite)s).lowerLeftPixel != lowerLeftPixel)
        {
            s.uvsInitialized = false;
            return true;
        }

      if (((SimpleSprite)s).pixelDimensions != pixelDimensions )
        {
            s.uvsInitialized = false;
            return true;
        }


        return false;
    }
}
