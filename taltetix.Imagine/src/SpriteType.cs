using System;

namespace taltetix.Imagine
{
    /// <summary>
    /// Sprite type
    /// </summary>
    [Serializable]
    public enum SpriteType : byte
    {
        /// <summary>
        /// Static sprite
        /// </summary>
        Static,
        /// <summary>
        /// Animated sprite
        /// </summary>
        Animated,
        /// <summary>
        /// Movable sprite
        /// </summary>
        Movable,
        /// <summary>
        /// Animated &amp; movable sprite
        /// </summary>
        AnimatedMovable
    }
}
