/*
 * Gathers touch input from a TouchHandler attached to a window and turns it into game queries such
 * as taps, swipes, scroll, rotation, double taps and a corner-touch sequence. TouchMove events add
 * points to a TouchMotion record kept in touchMotions under the event's id, and the first event of
 * each new id also advances the sequence counter in RegisterKonami. Update advances every motion
 * and then drops motions that have no points left. Every method that reads or changes touchMotions
 * locks on the dictionary itself, so the move handler, Update and the queries never touch it at
 * the same time. Most queries are true when any one motion matches; scroll and rotation are
 * averages.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Windows7.Multitouch;
using Windows7.Multitouch.Interop;
using TheBridge.Clock;
using System.Management;

namespace TheBridge.Input
{
    class TouchManager
    {
        /// <summary>
        /// Stays null if the handler could not be created, and then no motions ever arrive and
        /// every query reports no touch.
        /// </summary>
        readonly TouchHandler touchHandler;

        /// <summary>
        /// Public and used as the lock object, so any outside code that reads or changes it should
        /// take the same lock.
        /// </summary>
        public Dictionary<int, TouchMotion> touchMotions;

        public static float DeviceDependentTouchMultiplier = 1f;

        public TouchManager(IntPtr windowHandle)
        {
            touchMotions = new Dictionary<int, TouchMotion>();
            // Any failure while creating or hooking up the handler is swallowed, leaving a working
            // but permanently empty manager.
            try
            {
                touchHandler = Win32Helper.Factory.CreateHandler<TouchHandler>(windowHandle);
                if (touchHandler != null)
                {
                    touchHandler.TouchMove += delegate(object s, TouchEventArgs e)
                    {
                        lock (touchMotions)
                        {
                            // The first move event for an id creates its TouchMotion, so ids start
                            // being tracked without a separate touch-down event.
                            if(!touchMotions.ContainsKey(e.Id))
                            {
                                touchMotions.Add(e.Id, new TouchMotion());
                            }
                            touchMotions[e.Id].AddPoint(e);
                            // Called on every move event, but RegisterKonami acts only on the
                            // first event of an id greater than any id seen before.
                            RegisterKonami(e.Id);
                        }
                    };
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks WMI for Win32_ComputerSystem and returns 2/3 when the manufacturer and model
        /// strings contain the substrings checked below and the model has no "2"; otherwise it
        /// returns 1. Any query failure, or a null property whose ToString throws, is caught and
        /// also gives 1, and if several rows are returned, any matching row gives 2/3.
        /// </summary>
        public static float GetInitialTouchCalibration()
        {
            float value = 1;
            try
            {
                ManagementObjectSearcher Sysinfo = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
                foreach (ManagementObject sysinf in Sysinfo.Get())
                {
                    if (sysinf["manufacturer"].ToString().ToLower().Contains("microsoft") && sysinf["model"].ToString().ToLower().Contains("surface") && !sysinf["model"].ToString().Contains("2"))
                    {
                        value = (2f / 3f);
                    }
                }
            }
            catch
            {

            }
            return value;
        }

        /// <summary>
        /// Must run once per frame so motions can age; motions with no remaining points are removed
        /// only after every motion has been updated.
        /// </summary>
        public void Update()
        {
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    motion.Update();
                }

                // Removing an entry while enumerating a Dictionary invalidates the enumerator, so
                // the scan removes one key, breaks and starts over until a full pass finds nothing
                // to remove.
                bool foundToRemove;
                do
                {
                    foundToRemove = false;
                    foreach (int key in touchMotions.Keys)
                    {
                        if (!touchMotions[key].HasAtLeastOnePoint())
                        {
                            touchMotions.Remove(key);
                            foundToRemove = true;
                            break;
                        }
                    }
                }
                while (foundToRemove);
            }
        }

        /// <summary>
        /// konamiIndex counts correct steps of an 8-touch sequence, and lastKonamiEventIndex holds
        /// the highest id already counted, so each new touch counts once.
        /// </summary>
        int konamiIndex = 0;
        int lastKonamiEventIndex = int.MinValue;
        private void RegisterKonami(int eventID)
        {
            // Ids at or below the last one counted are ignored, so extra moves of the same finger
            // and reused lower ids do not advance the sequence.
            if (eventID <= lastKonamiEventIndex)
                return;
            lastKonamiEventIndex = eventID;

            // Only the screen position where the touch began is judged: steps 0 and 1 need Y at
            // most 200, steps 2 and 3 need Y at least 880, steps 4 and 6 need X at most 200, and
            // steps 5 and 7 need X at least 1720.
            Vector2 screenPoint = touchMotions[eventID].firstTouchTime.ScreenPoint;
            // A touch in the wrong place resets the count to 0 and is not counted as a new step 0;
            // for example, at step 2 a touch at Y 100 fails the Y < 880 test, so the count drops
            // to 0 and that touch is discarded.
            if (screenPoint.Y > 200f)
            {
                if (konamiIndex == 0 || konamiIndex == 1)
                {
                    konamiIndex = 0;
                    return;
                }
            }
            if (screenPoint.Y < 880f)
            {
                if (konamiIndex == 2 || konamiIndex == 3)
                {
                    konamiIndex = 0;
                    return;
                }
            }
            if (screenPoint.X > 200f)
            {
                if (konamiIndex == 4 || konamiIndex == 6)
                {
                    konamiIndex = 0;
                    return;
                }
            }
            if (screenPoint.X < 1720f)
            {
                if (konamiIndex == 5 || konamiIndex == 7)
                {
                    konamiIndex = 0;
                    return;
                }
            }

            // The count keeps rising past 8 until ContainsKonami reads and clears it.
            konamiIndex++;
        }

        /// <summary>
        /// Reading a completed sequence consumes it: the first call after 8 steps returns true and
        /// resets the count, and later calls return false.
        /// </summary>
        public bool ContainsKonami()
        {
            if (konamiIndex >= 8)
            {
                konamiIndex = 0;
                return true;
            }
            return false;
        }

        long nextAllowedDoubleTapDTime = 0L;
        public void NullifyNextDoubleTap()
        {
            // Blocks ContainsDoubleTap until 5 * 1000000 GameClock units from now.
            nextAllowedDoubleTapDTime = GameClock.DTNow + 5 * 1000000;
        }

        /// <summary>
        /// A double tap is two different tracked motions whose first touches both began within the
        /// last 3 * 1000000 clock units, began within that span of each other, and lie within
        /// squared distance 4000 of each other.
        /// </summary>
        public bool ContainsDoubleTap()
        {
            if(nextAllowedDoubleTapDTime > GameClock.DTNow)
            {
                return false;
            }
            bool hasDoubleTap = false;
            lock (touchMotions)
            {
                foreach (int firstID in touchMotions.Keys)
                {
                    if (touchMotions[firstID].firstTouchTime.Time >= GameClock.DTNow - 3 * 1000000)
                    {
                        foreach (int secondID in touchMotions.Keys)
                        {
                            // The firstID > secondID test checks each pair once and never pairs a
                            // motion with itself.
                            if (firstID > secondID && touchMotions[secondID].firstTouchTime.Time >= GameClock.DTNow - 3 * 1000000)
                            {
                                TouchMotion firstMotion = touchMotions[firstID];
                                TouchMotion secondMotion = touchMotions[secondID];
                                if (Math.Abs(firstMotion.firstTouchTime.Time - secondMotion.firstTouchTime.Time) < 3 * 1000000)
                                {
                                    Vector2 firstTouchPoint = firstMotion.firstTouchTime.ScreenPoint;
                                    Vector2 secondTouchPoint = secondMotion.firstTouchTime.ScreenPoint;
                                    // A squared distance of 4000 is a radius of about 63.2 screen
                                    // units.
                                    if ((firstTouchPoint - secondTouchPoint).LengthSquared() < 4000) //70 (ish) pixel radius
                                    {
                                        hasDoubleTap = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (hasDoubleTap)
                            break;
                    }
                }
            }
            return hasDoubleTap;
        }

        /// <summary>
        /// Returns the largest tracked id, or 0 when nothing is tracked, and never a negative id
        /// because the search starts from 0.
        /// </summary>
        public int GetMostRecentIndex()
        {
            int mostRecentIndex = 0;
            lock (touchMotions)
            {
                foreach (int index in touchMotions.Keys)
                    mostRecentIndex = Math.Max(index, mostRecentIndex);
            }
            return mostRecentIndex;
        }

        public bool HasAtLeastOnePoint()
        {
            bool hasAPoint = false;
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    if (motion.HasAtLeastOnePoint())
                    {
                        hasAPoint = true;
                        break;
                    }
                }
            }
            return hasAPoint;
        }

        public bool ContainsLeftSwipeGesture()
        {
            bool containsLeftwardSwipe = false;
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    if (motion.ContainsLeftSwipeGesture())
                    {
                        containsLeftwardSwipe = true;
                        break;
                    }
                }
            }
            return containsLeftwardSwipe;
        }

        public bool TapWithinRange(Vector2 center, float radiusSquared)
        {
            bool hasATapWithinRadius = false;
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    if (motion.TapWithinRange(center, radiusSquared))
                    {
                        hasATapWithinRadius = true;
                        break;
                    }
                }
            }
            if (!hasATapWithinRadius)
            {
                // When no motion taps inside the circle, any bottom-up or top-down gesture still
                // counts as a hit; each helper takes the lock on its own after this lock has been
                // released.
                return ContainsBottomUpTouchGesture() || ContainsTopDownTouchGesture();
            }
            return hasATapWithinRadius;
        }

        public bool HasBacktrackGesture()
        {
            bool hasABacktrack = false;
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    if (motion.HasBacktrackGesture())
                    {
                        hasABacktrack = true;
                        break;
                    }
                }
            }
            return hasABacktrack;
        }

        /// <summary>
        /// Averages over every motion, including those that do not scroll; for example, scrolls of
        /// 10 and 0 give 5, and an empty dictionary gives 0 rather than dividing by zero.
        /// </summary>
        public float GetVerticalScroll()
        {
            float scroll = 0f;
            float relevantInputs = 0;
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    scroll += motion.GetVerticalScroll();
                    relevantInputs += 1f;
                }
            }
            if (relevantInputs == 0f)
                return 0f;
            return scroll / relevantInputs;
        }

        public bool IsTouchingContinueForLoadingScreen(long afterThisTime)
        {
            bool found = false;
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    if (motion.IsTouchingContinueForLoadingScreen(afterThisTime))
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        public bool ContainsBottomUpTouchGesture()
        {
            bool found = false;
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    if (motion.ContainsBottomUpTouchGesture())
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        public bool ContainsTopDownTouchGesture()
        {
            bool found = false;
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    if (motion.ContainsTopDownTouchGesture())
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        public Vector2 GetMostRecentWorldTouchPoint()
        {
            // Returned unchanged when no motion qualifies, so callers must compare against this
            // exact value to detect that no touch point was found.
            Vector2 interactionWithItem = new Vector2(-1.2345678e7f);

            //Only touch points that are clustered together, are non-history touch points and have no rotation gesture are considered.
            long bestTimeSoFar = 0;
            int bestIndexSoFar = 0;
            lock (touchMotions)
            {
                foreach (int touchID in touchMotions.Keys)
                {
                    TouchMotion motion = touchMotions[touchID];
                    // Motions that ever backtracked, that are spread out, or that rotate by 0.05
                    // or more are skipped.
                    if (!motion.HasEverBacktracked && motion.AreTouchPointsClusteredTogether() &&
                        Math.Abs(motion.RotationGestureAmount) < 0.05f)
                    {
                        TouchTime? lastTime = motion.GetMostRecentTouchPoint();
                        if (lastTime != null)
                        {
                            // This difference is negative whenever the candidate is newer, so any
                            // newer point also counts as close. For example, with the best at time
                            // 10,000,000 and id 3, a candidate at 9,000,000 with id 5 is 1,000,000
                            // older and has a higher id, so it wins and the best time falls to
                            // 9,000,000.
                            bool closeInTime = bestTimeSoFar - lastTime.Value.Time < 1.5 * 1000 * 1000; //One and a half second
                            if (lastTime.Value.Time > bestTimeSoFar || (closeInTime && touchID > bestIndexSoFar))
                            {
                                if (closeInTime)
                                {//Very close in time, so that the more recent touch point index is better
                                    bestIndexSoFar = touchID;
                                }
                                bestTimeSoFar = lastTime.Value.Time;
                                interactionWithItem = lastTime.Value.WorldPoint;
                            }
                        } //Else no touch shown.
                    }
                }
            }
            return interactionWithItem;
        }

        public bool IsFirstPointInRectangle(ref Rectangle rectangle)
        {
            bool isFirstPointInRectangle = false;
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    if (motion.IsFirstPointInRectangle(ref rectangle))
                    {
                        isFirstPointInRectangle = true;
                        break;
                    }
                }
            }
            if (isFirstPointInRectangle)
            {
                // A hit here also suppresses double-tap detection for a while, so touching a
                // rectangle is not read as part of a double tap.
                NullifyNextDoubleTap();
            }
            return isFirstPointInRectangle;
        }

        /// <summary>
        /// Averages only rotations larger than 0.05 in magnitude; for example, 0.3 and 0.01 give
        /// 0.3, and 0 is returned when no motion qualifies.
        /// </summary>
        public float GetRotatingGestureAmount()
        {
            float gesture = 0f;
            float relevantInputs = 0;
            lock (touchMotions)
            {
                foreach (TouchMotion motion in touchMotions.Values)
                {
                    float rotationGesture = motion.RotationGestureAmount;
                    if (Math.Abs(rotationGesture) > .05f)
                    {
                        gesture += rotationGesture;
                        relevantInputs++;
                    }
                }
            }
            if (relevantInputs == 0f)
                return 0f;
            return gesture / relevantInputs;
        }
    }
}
