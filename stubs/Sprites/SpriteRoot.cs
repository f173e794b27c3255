// Stand-in of the sprite package that SimpleSpriteMirror extends, which is not to be had here:
// only the members that the mirror uses. The base mirror keeps nothing, so it reports no change.
using UnityEngine;

public class SpriteRoot
{
    public bool uvsInitialized;
}

public class SimpleSprite : SpriteRoot
{
    public Vector2 lowerLeftPixel;
    public Vector2 pixelDimensions;
}

public class SpriteRootMirror
{
    public virtual void Mirror(SpriteRoot s)
    {
    }

    public virtual bool DidChange(SpriteRoot s)
    {
        return false;
    }
}
