using System;

namespace taltetix.Imagine
{
    /// <summary>
    /// Movement type
    /// </summary>
    [Serializable]
    public enum MovementType : byte
    {
        /// <summary>
        /// Static
        /// </summary>
        Static,
        /// <summary>
        /// Front
        /// </summary>
        Front,
        /// <summary>
        /// Rear
        /// </summary>
        Rear,
        /// <summary>
        /// Horizontal
        /// </summary>
        Horizontal,
        /// <summary>
        /// Up
        /// </summary>
        Up,
        /// <summary>
        /// Down
        /// </summary>
        Down,
        /// <summary>
        /// Vertical
        /// </summary>
        Vertical,
        /// <summary>
        /// Horizontal-vertical
        /// </summary>
        HorizontalVertical,
        /// <summary>
        /// Free move
        /// </summary>
        FreeMove,
        /// <summary>
        /// Ball
        /// </summary>
        Ball
    }
}
