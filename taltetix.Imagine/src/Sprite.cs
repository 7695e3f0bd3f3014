using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace taltetix.Imagine
{
    /// <summary>
    /// Sprite class
    /// </summary>
    [Serializable]
    public class Sprite
    {
        /// <summary>
        /// List of frames of sprite
        /// </summary>
        public List<Picture> Frames = new List<Picture>();
        /// <summary>
        /// Location of sprite
        /// </summary>
        public PointF Location;

        /// <summary>
        /// Type of sprite
        /// </summary>
        public SpriteType Type;
        /// <summary>
        /// True - use automove. This property don't affect on switch to false..
        /// </summary>
        public bool AutoMove = true;
        /// <summary>
        /// Movement type
        /// </summary>
        public MovementType Movement;

        /// <summary>
        /// Movement change threshold
        /// </summary>
        public int MovementChangeThreshold = 0;
        /// <summary>
        /// Current movement change state
        /// </summary>
        public int CurrentMovementState = 0;
        /// <summary>
        /// Frame change threshold
        /// </summary>
        public int FrameChangeThreshold = 0;
        /// <summary>
        /// Current frame change state
        /// </summary>
        public int CurrentFrameState = 0;
        /// <summary>
        /// Current frame index
        /// </summary>
        public int CurrentFrameIndex = 0;

        /// <summary>
        /// Count of frames
        /// </summary>
        public virtual int FrameCount 
        { 
            get 
            { 
                return Frames.Count;
            } 
        }
        /// <summary>
        /// Return current frame
        /// </summary>
        public virtual Picture CurrentFrame 
        { 
            get 
            {
                // An out-of-range index gives null, and with no frames every index does. Width,
                // Height and the DrawTo overloads that use CurrentFrame then throw
                // NullReferenceException.
                return (CurrentFrameIndex < 0 || CurrentFrameIndex >= FrameCount) ? null : Frames[CurrentFrameIndex];
            } 
        }
        /// <summary>
        /// Width of sprite
        /// </summary>
        public virtual int Width
        {
            get
            {
                return CurrentFrame.Width;
            }
        }
        /// <summary>
        /// Height of sprite
        /// </summary>
        public virtual int Height
        {
            get
            {
                return CurrentFrame.Height;
            }
        }
        /// <summary>
        /// On move event
        /// </summary>
        public virtual event StaticData.VoidHandler OnMove;

        /// <summary>
        /// Transparency
        /// </summary>
        public Color Transparency = Color.Transparent;

        /// <summary>
        /// Max x-coordinate
        /// </summary>
        public float maxX = 0;
        /// <summary>
        /// Max y-coordinate
        /// </summary>
        public float maxY = 0;

        /// <summary>
        /// User x-deviation
        /// </summary>
        public float devX = 1f;
        /// <summary>
        /// User y-deviation
        /// </summary>
        public float devY = 1f;

        //constructors
        /// <summary>
        /// Create instance of sprite
        /// </summary>
        public Sprite()
        { }
        /// <summary>
        /// Create instance of sprite
        /// </summary>
        /// <param name="type">Type of sprite</param>
        /// <param name="movement">Movement type</param>
        public Sprite(SpriteType type, MovementType movement)
        {
            Type = type;
            Movement = movement;
        }
        /// <summary>
        /// Create instance of sprite
        /// </summary>
        /// <param name="type">Type of sprite</param>
        /// <param name="movement">Movement type</param>
        /// <param name="autoMove">True - auto move</param>
        public Sprite(SpriteType type, MovementType movement, bool autoMove)
            : this(type, movement)
        {
            AutoMove = autoMove;
        }
        /// <summary>
        /// Create instance of sprite
        /// </summary>
        /// <param name="type">Type of sprite</param>
        /// <param name="movement">Movement type</param>
        /// <param name="autoMove">True - auto move</param>
        /// <param name="frames">Frames</param>
        public Sprite(SpriteType type, MovementType movement, bool autoMove, List<Picture> frames)
            : this(type, movement, autoMove)
        {
            // The list is kept, not copied, so frames added to it later belong to the sprite too.
            Frames = frames;
        }
        /// <summary>
        /// Create instance of sprite
        /// </summary>
        /// <param name="type">Type of sprite</param>
        /// <param name="movement">Movement type</param>
        /// <param name="autoMove">True - auto move</param>
        /// <param name="movementChangeThreshold">Movement change threshold</param>
        /// <param name="frameChangeThreshold">Frame change threshold</param>
        public Sprite(SpriteType type, MovementType movement, bool autoMove,
            int movementChangeThreshold,
            int frameChangeThreshold)
            : this(type, movement, autoMove)
        {
            MovementChangeThreshold = movementChangeThreshold;
            FrameChangeThreshold = frameChangeThreshold;
        }
        /// <summary>
        /// Create instance of sprite
        /// </summary>
        /// <param name="type">Type of sprite</param>
        /// <param name="movement">Movement type</param>
        /// <param name="autoMove">True - auto move</param>
        /// <param name="movementChangeThreshold">Movement change threshold</param>
        /// <param name="frameChangeThreshold">Frame change threshold</param>
        /// <param name="frames">Frames</param>
        public Sprite(SpriteType type, MovementType movement, bool autoMove,
            int movementChangeThreshold,
            int frameChangeThreshold,
            List<Picture> frames)
            : this(type, movement, autoMove, movementChangeThreshold, frameChangeThreshold)
        {
            // The caller's list is kept, as in the shorter overload.
            Frames = frames;
        }

        //methods & etc.
        /// <summary>
        /// Movement tick
        /// </summary>
        /// <returns>Is changed</returns>
        protected virtual bool MovementTick()
        {
            // The counter rises before the test, so a threshold of N moves on every (N + 1)th
            // tick. With 1, the ticks return false, true, false, true.
            bool res = true;
            if (++CurrentMovementState > MovementChangeThreshold)
            {
                CurrentMovementState = 0;
                // With AutoMove the step is taken here, and the method returns without raising
                // OnMove. Otherwise OnMove is raised, and a change is reported only if the handler
                // moved Location.
                if (AutoMove)
                {
                    switch (Movement)
                    {
                        case MovementType.Static:
                            break;
                        case MovementType.Front:
                            Location.X++;
                            break;
                        case MovementType.Rear:
                            Location.X--;
                            break;
                        case MovementType.Horizontal:
                            // One outcome in three leaves the sprite in place and reports no
                            // change.
                            switch (StaticData.Generator.Next(3))
                            {
                                case 0: res = false; break;
                                case 1: Location.X++; break;
                                case 2: Location.X--; break;
                            }
                            break;
                        case MovementType.Up:
                            Location.Y--;
                            break;
                        case MovementType.Down:
                            Location.Y++;
                            break;
                        case MovementType.Vertical:
                            switch (StaticData.Generator.Next(3))
                            {
                                case 0: res = false; break;
                                case 1: Location.Y--; break;
                                case 2: Location.Y++; break;
                            }
                            break;
                        case MovementType.HorizontalVertical:
                            switch (StaticData.Generator.Next(5))
                            {
                                case 0: res = false; break;
                                case 1: Location.X++; break;
                                case 2: Location.X--; break;
                                case 3: Location.Y--; break;
                                case 4: Location.Y++; break;
                            }
                            break;
                        case MovementType.FreeMove:
                            // Nine outcomes: stay, or take one of the eight neighbouring steps.
                            switch (StaticData.Generator.Next(9))
                            {
                                case 0: res = false; break;
                                case 1: Location.X++; break;
                                case 2: Location.X--; break;
                                case 3: Location.Y--; break;
                                case 4: Location.Y++; break;
                                case 5: Location.X--; Location.Y--; break;
                                case 6: Location.X++; Location.Y--; break;
                                case 7: Location.X++; Location.Y++; break;
                                case 8: Location.X--; Location.Y++; break;
                            }
                            break;
                        case MovementType.Ball:
                            // Ball keeps its location within 0..maxX and 0..maxY. On reaching a
                            // bound it is put back on it, and its speed on that axis is redrawn as
                            // Generator.Next(4) + 1, pointing inward. With maxX = 100, X = 98 and
                            // devX = 3, the next X is 100 and devX turns negative. The bounds
                            // apply to the location, not to the frame's right or bottom edge. Left
                            // at 0, they bring X and Y back to 0 on every tick.
                            Location.X += devX;
                            Location.Y += devY;
                            if (Location.X <= 0)
                            {
                                Location.X = 0;
                                devX = StaticData.Generator.Next(4) + 1;
                            }
                            else if (Location.X >= maxX)
                            {
                                Location.X = maxX;
                                devX = -(StaticData.Generator.Next(4) + 1);
                            }
                            if (Location.Y <= 0)
                            {
                                Location.Y = 0;
                                devY = StaticData.Generator.Next(4) + 1;
                            }
                            else if (Location.Y >= maxY)
                            {
                                Location.Y = maxY;
                                devY = -(StaticData.Generator.Next(4) + 1);
                            }
                            break;
                    }
                    return res;
                }

                //invoke OnMove event
                PointF last = Location;
                if (OnMove != null)
                    OnMove();
                res = last != Location;
            }
            else
                res = false;

            return res;
        }
        /// <summary>
        /// Frame tick
        /// </summary>
        /// <returns>Is changed</returns>
        protected virtual bool FrameTick()
        {
            // Counting works as in MovementTick. The index wraps on reaching FrameCount, so two
            // frames run 0, 1, 0.
            if (++CurrentFrameState > FrameChangeThreshold)
            {
                CurrentFrameState = 0;
                CurrentFrameIndex++;
                if (CurrentFrameIndex == FrameCount)
                    CurrentFrameIndex = 0;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Load sprite from directory
        /// </summary>
        /// <param name="directory">Directory</param>
        /// <param name="changeThreshold">Change threshold</param>
        /// <param name="autodetectTransparency">True - auto detect transparency</param>
        /// <param name="addReverseFrames">True - add reverse frames</param>
        /// <returns>Sprite object</returns>
        public static Sprite Load(string directory, int changeThreshold,
            bool autodetectTransparency, bool addReverseFrames)
        {
            // Load makes an animated sprite that never moves itself: movement threshold 0, with
            // frames switching every changeThreshold + 1 ticks.
            Sprite animation = new Sprite(SpriteType.Animated, MovementType.Static,
                false, 0, changeThreshold);
            // Every file in the directory becomes a frame, in the order GetFiles returns, which is
            // not guaranteed to be sorted by name. A file that is not an image makes
            // Image.FromFile throw.
            string[] files = System.IO.Directory.GetFiles(directory);
            foreach (var file in files)
            {
                Image image = Image.FromFile(file);
                // The Image goes through the implicit conversion to Picture, which needs a Bitmap.
                animation.Frames.Add(image);
            }
            if (addReverseFrames)
            {
                // The snapshot keeps the enumeration off the list being extended. The appended
                // frames are the same Picture objects, not copies: frames A, B become A, B, B, A,
                // and a pixel change in one shows in its twin.
                animation.Frames.AddRange(animation.Frames.ToArray().Reverse());
            }
            if (autodetectTransparency && animation.FrameCount > 0)
                animation.Transparency = animation.CurrentFrame.ColorPoints[0, 0];
            return animation;
        }
        /// <summary>
        /// Switch tick
        /// </summary>
        /// <returns>Is changed</returns>
        public virtual bool Tick()
        {
            bool res = false;
            // A Static sprite does nothing, and its counters do not advance either.
            if (Type != SpriteType.Static)
            {
                if (Type == SpriteType.AnimatedMovable || Type == SpriteType.Movable)
                    res = MovementTick();
                // The non-short-circuit |= still runs FrameTick after a movement change, so an
                // AnimatedMovable sprite keeps animating on ticks where it moved.
                if (Type == SpriteType.AnimatedMovable || Type == SpriteType.Animated)
                    res |= FrameTick();
            }
            return res;
        }

        /// <summary>
        /// Draw this sprite to destination
        /// </summary>
        /// <param name="destination">Destination</param>
        public virtual void DrawTo(Picture destination)
        {
            // The cast truncates toward zero: 2.9 draws at 2, and -0.9 at 0.
            CurrentFrame.DrawTo(destination, (int)Location.X, (int)Location.Y,
                Transparency);
        }

        /// <summary>
        /// Draw this sprite to destination
        /// </summary>
        /// <param name="frame">Frame</param>
        /// <param name="destination">Destination</param>
        /// <param name="x">X-coordinate</param>
        /// <param name="y">Y-coordinate</param>
        public virtual void DrawTo(Picture frame, Picture destination, int x, int y)
        {
            // This draws any given frame, using this sprite's key colour.
            frame.DrawTo(destination, x, y, Transparency);
        }
        /// <summary>
        /// Draw this sprite to destination
        /// </summary>
        /// <param name="destination">Destination</param>
        /// <param name="location">Location</param>
        public virtual void DrawTo(Picture destination, Point location)
        {
            CurrentFrame.DrawTo(destination, location.X, location.Y, Transparency);
        }
        /// <summary>
        /// Draw this sprite to destination
        /// </summary>
        /// <param name="destination">Destination</param>
        /// <param name="location">Location</param>
        public virtual void DrawTo(Picture destination, Area location)
        {
            // The Area overloads go through GDI+ scaling and ignore Transparency.
            CurrentFrame.DrawTo(destination, location);
        }
        /// <summary>
        /// Draw this sprite to destination
        /// </summary>
        /// <param name="destination">Destination</param>
        /// <param name="targetLocation">Target location</param>
        /// <param name="sourceLocation">Source location</param>
        public virtual void DrawTo(Picture destination, 
            Area targetLocation, 
            Area sourceLocation)
        {
            CurrentFrame.DrawTo(destination, targetLocation, sourceLocation);
        }

        /// <summary>
        /// Create copy of this sprite
        /// </summary>
        /// <returns></returns>
        public virtual Sprite Clone()
        {
            // This is a shallow copy. Frames is the same list, and OnMove keeps the same handlers
            // as the original. Location, the counters and the other value fields are copied.
            return (Sprite)this.MemberwiseClone();
        }
    }
}
