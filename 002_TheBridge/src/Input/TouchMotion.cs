/*
 * Buffers timestamped touch samples and derives gestures from them: swipes, a backtrack swipe,
 * vertical scroll, taps, clustering and a circular rotation amount. AddPoint converts each raw
 * touch into screen and world coordinates and enqueues it. Update drops samples older than one
 * second, smooths the rotation amount and keeps the backtrack latch alive only while touches
 * continue. The query methods scan the queue in enqueue order, each with its own recency window
 * measured against GameClock.DTNow. Every access to the queue in this class locks on the queue
 * itself, and firstTouchTime, the rotation state and the backtrack flags carry state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TheBridge.Clock;
using TheBridge.Cameras;
using TheBridge.Rendering;
using Microsoft.Xna.Framework;
using TheBridge.GameElements;
using TheBridge.Mathematics;
using TheBridge.Screens;

namespace TheBridge.Input
{
    class TouchMotion
    {
        /// <summary>
        /// Default recency window shared by most queries below: a sample counts as current only if
        /// its Time is within this many ticks of GameClock.DTNow, where 10000000 ticks is one
        /// second.
        /// </summary>
        public const long StandardCutOffTime = 1500000L;// 0.15 seconds

        /// <summary>
        /// Holds the total vertical offset seen on the previous GetVerticalScroll call, not the
        /// value that call returned, so each call can return only the change since then.
        /// </summary>
        private float lastGetVerticalScrollReturnValue = 0.0f;

        /// <summary>
        /// Touch samples in the order they were added, oldest at the head; Update prunes from the
        /// head, which relies on that order matching time order.
        /// </summary>
        public Queue<TouchTime> fuzzyTouchPoints = new Queue<TouchTime>();
        
        /// <summary>
        /// AddPoint sets this to the first sample it adds while Time here is still zero, the
        /// default for this struct; within this class it is not assigned again after that.
        /// </summary>
        public TouchTime firstTouchTime;
        /// <summary>
        /// Time of the last reported left swipe, used to ignore further left swipes for one second.
        /// </summary>
        private long lastLeftSwipeGestureTime = 0L;
        /// <summary>
        /// Smoothed rotation amount written by Update. HasBacktrackGesture treats a magnitude above
        /// 0.1 as rotation in progress, while the vertical swipe checks test only for values above
        /// 0.1.
        /// </summary>
        public float RotationGestureAmount = 0.0f;

        /// <summary>
        /// Latched by HasBacktrackGesture when it detects the swipe, and kept true by Update only
        /// while touches keep arriving inside StandardCutOffTime.
        /// </summary>
        private bool IsDoingBacktrack;
        /// <summary>
        /// Set once a latched backtrack coincides with an active TimeBacktracker; from then on
        /// Update holds RotationGestureAmount at zero.
        /// </summary>
        public bool HasEverBacktracked;
        /// <summary>
        /// Samples older than this are ignored by CalculateRotatingGestureAmount; it moves forward
        /// when the side of motion around the estimated circle center flips.
        /// </summary>
        private long rotationalCrossProductChangeTime = 0L;
        /// <summary>
        /// Set when Update sees the screens paused and never cleared in this class; once set,
        /// HasBacktrackGesture returns true only for a backtrack that is already latched.
        /// </summary>
        private bool hasBeenPaused = false;

        /// <summary>
        /// Time of the last frame whose raw rotation exceeded 0.7 in magnitude; the vertical swipe
        /// checks stay off for 3000000 ticks after it.
        /// </summary>
        private long lastCircleGestureTime = 0L;

        public TouchMotion()
        {

        }

        /// <summary>
        /// ScreenPoint divides the location by ScreenRatio times the device multiplier and
        /// subtracts the widescreen offset; WorldPoint divides by the device multiplier only, then
        /// maps through the inverse camera draw matrix and a 1/ScreenRatio scale.
        /// </summary>
        public void AddPoint(Windows7.Multitouch.TouchEventArgs e)
        {
            lock (fuzzyTouchPoints)
            {
                float resizeRatio = Drawer.ScreenRatio * TouchManager.DeviceDependentTouchMultiplier;
                Vector2 offset = Drawer.GetWideScreenOffset(true)/Drawer.ScreenRatio;
                TouchTime point = new TouchTime();
                point.ScreenPoint = new Vector2(e.Location.X / resizeRatio, e.Location.Y / resizeRatio) - offset;

                if (!Drawer.MirrorScreen)
                {
                    point.WorldPoint = Vector2.Transform(new Vector2(e.Location.X / TouchManager.DeviceDependentTouchMultiplier, e.Location.Y / TouchManager.DeviceDependentTouchMultiplier), Matrix.Invert(Camera.DrawMatrix) * Matrix.CreateScale(1.0f / Drawer.ScreenRatio));
                }
                else
                {
                    // In mirrored mode the X coordinate is reflected against a 1920-pixel width
                    // before the same inverse camera transform.
                    float pixelWidth = 1920;
                    point.WorldPoint = Vector2.Transform(new Vector2((pixelWidth - (e.Location.X / Drawer.ScreenRatio)) * resizeRatio + offset.X, (e.Location.Y / TouchManager.DeviceDependentTouchMultiplier)), Matrix.Invert(Camera.DrawMatrix)*Matrix.CreateScale(1.0f / Drawer.ScreenRatio));
                }

                point.Time = GameClock.DTNow;
                // Adds the sample only if no queued sample compares equal to it, so a repeated
                // event does not weigh twice in the gesture statistics.
                if (!fuzzyTouchPoints.Contains(point))
                {
                    fuzzyTouchPoints.Enqueue(point);
                }

                if (firstTouchTime.Time == 0L)
                {
                    firstTouchTime = point;
                }
            }
        }

        /// <summary>
        /// Each call blends the rotation amount once, so how fast it settles depends on how often
        /// this runs.
        /// </summary>
        public void Update()
        {
            lock (fuzzyTouchPoints)
            {
                // Pruning stops at the first sample still within one second, which relies on
                // samples being queued in time order.
                while (fuzzyTouchPoints.Count > 0 && fuzzyTouchPoints.Peek().Time < GameClock.DTNow - 10000000L)//1 second
                {
                    fuzzyTouchPoints.Dequeue();
                }
            }

            if (GameWorld.screens.IsPaused)
            {
                hasBeenPaused = true;
            }
            if (!HasEverBacktracked)
            {
                float crossProductChange = CalculateRotatingGestureAmount();
                // Exponential smoothing of 70% previous and 30% new: starting from 0 with a steady
                // raw value of 1, the amount goes 0.3, 0.51, 0.657 and so on.
                RotationGestureAmount = .7f * RotationGestureAmount + .3f * crossProductChange;
                // A strong raw rotation marks a circle gesture, which the vertical swipe checks
                // use to suppress themselves.
                if (Math.Abs(crossProductChange) > .7f)
                {
                    lastCircleGestureTime = GameClock.DTNow;
                }
            }
            else
            {
                RotationGestureAmount = 0.0f;
            }
            if (IsDoingBacktrack)
            {
                if (TimeBacktracker.IsActive())
                {
                    HasEverBacktracked = true;
                }

                // The latch survives only while some sample is newer than StandardCutOffTime; once
                // samples stop arriving it lapses and HasBacktrackGesture must detect a fresh
                // swipe.
                bool hasAToucherInTheLast15ms = false;
                lock (fuzzyTouchPoints)
                {
                    foreach (TouchTime point in fuzzyTouchPoints)
                    {
                        if (point.Time > GameClock.DTNow - StandardCutOffTime)
                        {
                            hasAToucherInTheLast15ms = true;
                            break;
                        }
                    }
                    IsDoingBacktrack = hasAToucherInTheLast15ms;
                }
            }
        }

        public bool HasAtLeastOnePoint()
        {
            bool returnValue = false;
            lock (fuzzyTouchPoints)
            {
                returnValue = fuzzyTouchPoints.Count > 0;
            }
            return returnValue;
        }

        /// <summary>
        /// Scans current samples in queue order and requires ScreenPoint.X to strictly decrease
        /// from each to the next; any sample that does not cancels the swipe. The X span must
        /// exceed 120: X values 500, 420, 350 span 150 and count.
        /// </summary>
        public bool ContainsLeftSwipeGesture()
        {
            float maxX = float.MinValue;
            float minX = float.MaxValue;

            bool hasPoints = true;
            float lastX = float.MaxValue;
            lock (fuzzyTouchPoints)
            {
                if (fuzzyTouchPoints.Count == 0)
                {
                    hasPoints = false;
                }
                else
                {
                    foreach (TouchTime point in fuzzyTouchPoints)
                    {
                        TouchTime p = (TouchTime)point;
                        if (p.Time >= GameClock.DTNow - StandardCutOffTime)
                        {
                            if (p.ScreenPoint.X < lastX)
                            {
                                lastX = p.ScreenPoint.X;
                            }
                            else
                            {
                                hasPoints = false;
                                break;
                            }
                            if (p.ScreenPoint.X > maxX)
                            {
                                maxX = p.ScreenPoint.X;
                            }
                            if (p.ScreenPoint.X < minX)
                            {
                                minX = p.ScreenPoint.X;
                            }
                        }
                    }
                }
            }
            // No sample fell inside the window.
            if (maxX == float.MinValue)
            {
                return false;
            }
            bool wasLeftSwipe = (hasPoints && maxX - minX > 120.0f);
            if (wasLeftSwipe)
            {
                // After a reported swipe, further swipes return false for 10000000 ticks; the
                // timestamp moves only when a swipe is reported.
                if (GameClock.DTNow < lastLeftSwipeGestureTime + 10000000L)
                {
                    return false;
                }
                lastLeftSwipeGestureTime = GameClock.DTNow;
            }

            return wasLeftSwipe;
        }

        /// <summary>
        /// Compares the first recorded touch's world position with center using squared lengths, so
        /// callers pass the radius already squared; a first touch older than StandardCutOffTime
        /// never counts.
        /// </summary>
        public bool TapWithinRange(Vector2 center, float radiusSquared)
        {
            if (firstTouchTime.Time > GameClock.DTNow - StandardCutOffTime)
            {
                return ((firstTouchTime.WorldPoint - center).LengthSquared() < radiusSquared);
            }
            return false;

        }

        /// <summary>
        /// Once latched, returns true without rescanning until Update clears the latch; the pause
        /// and rotation checks come before the scan so they cannot cancel a latched backtrack.
        /// </summary>
        public bool HasBacktrackGesture()
        {
            if (IsDoingBacktrack)
            {
                return true;
            }

            if (hasBeenPaused)
            {
                return false;
            }

            // An ongoing rotation gesture blocks detection, except while a level-over screen that
            // is not fading out is shown.
            if (Math.Abs(RotationGestureAmount) > .1f && !GameWorld.screens.ContainsLevelOverScreenThatIsntFadingOut())
            {
                IsDoingBacktrack = false;
                return false;
            }

            float maxY = float.MinValue;
            float minY = float.MaxValue;
            bool hasPoints = true;
            float lastY = float.MaxValue;
            lock (fuzzyTouchPoints)
            {
                if (fuzzyTouchPoints.Count == 0)
                {
                    hasPoints = false;
                }
                else
                {
                    foreach (TouchTime point in fuzzyTouchPoints)
                    {
                        TouchTime p = (TouchTime)point;
                        // This 15000000-tick window is longer than the one-second pruning in
                        // Update, so after Update runs every queued sample is in range.
                        if (p.Time >= GameClock.DTNow - 15000000L)
                        {
                            // ScreenPoint.X is tracked in the Y-named variables: a run must
                            // strictly decrease in X, and a sample that breaks it resets the range
                            // and is itself skipped, so the next sample starts a new run and only
                            // the last run is measured.
                            if (p.ScreenPoint.X < lastY)
                            {
                                lastY = p.ScreenPoint.X;
                            }
                            else
                            {
                                maxY = float.MinValue;
                                minY = float.MaxValue;
                                lastY = float.MaxValue;
                                continue;
                            }
                            if (p.ScreenPoint.X > maxY)
                            {
                                maxY = p.ScreenPoint.X;
                            }
                            if (p.ScreenPoint.X < minY)
                            {
                                minY = p.ScreenPoint.X;
                            }
                        }
                    }
                }
            }
            if (maxY == float.MinValue)
            {
                IsDoingBacktrack = false;
                return false;
            }

            // Default span needed: X values 1500, 1200, 900 span 600 and exceed 550.
            float screenWidthUnit = 550f;

            // When the level-over screen appeared before the first touch and is still showing, a
            // 75-unit stroke is enough.
            bool levelOverScreenExistedBeforeTheTouch = LevelOverScreen.LastLevelOverScreenCreationTimeDT < firstTouchTime.Time;
            if (levelOverScreenExistedBeforeTheTouch && GameWorld.screens.ContainsLevelOverScreenThatIsntFadingOut())
            {
                screenWidthUnit = 75.0f;
            }

            bool wasRightSwipe = (hasPoints && maxY - minY > screenWidthUnit);

		
            bool returnValue = wasRightSwipe;
            // Storing the result latches a detected backtrack for later calls and Update.
            IsDoingBacktrack = returnValue;
            return returnValue;
        }


        /// <summary>
        /// Returns the change since the previous call in the distance from the first touch's Y to
        /// the newest current sample's Y. Example: first touch Y 500, latest 480, stored total 12
        /// gives a total of 20, returns 8 and stores 20.
        /// </summary>
        public float GetVerticalScroll()
        {
            float amount = 0.0f;
            TouchTime? point = GetMostRecentTouchPoint();
            if (point != null)
            {
                if (point.Value.Time != 0L)
                {
                    amount = firstTouchTime.ScreenPoint.Y - point.Value.ScreenPoint.Y;
                    float temp = amount;
                    amount -= lastGetVerticalScrollReturnValue;
                    lastGetVerticalScrollReturnValue = temp;
                    
                }
                else
                {
                    // With no usable sample the stored total resets, so the next gesture starts
                    // from zero instead of producing a jump.
                    lastGetVerticalScrollReturnValue = 0.0f;
                }
            }
            else
            {
                lastGetVerticalScrollReturnValue = 0.0f;
            }
            return amount;
        }

        /// <summary>
        /// True when at least three samples from the last 4500000 ticks all lie within 30 units of
        /// their mean screen position; the final test compares squared distances against 900.
        /// </summary>
        public bool AreTouchPointsClusteredTogether()
        {
            Vector2 avg = Vector2.Zero;
            float count = 0.0f;
            lock (fuzzyTouchPoints)
            {
                foreach (TouchTime point in fuzzyTouchPoints)
                {
                    if (point.Time >= GameClock.DTNow - 4500000L)
                    {
                        avg += point.ScreenPoint;
                        count++;
                    }
                }
            }

            if (count < 3)
            {
                return false;
            }
            avg /= count;

            float maxDistanceSquared = float.MinValue;
            lock (fuzzyTouchPoints)
            {
                foreach (TouchTime point in fuzzyTouchPoints)
                {
                    if (point.Time >= GameClock.DTNow - 4500000L)
                    {
                        float distanceSquared = (point.ScreenPoint - avg).LengthSquared();
                        if (distanceSquared > maxDistanceSquared)
                        {
                            maxDistanceSquared = distanceSquared;
                        }
                    }
                }
            }
            return maxDistanceSquared < 30.0f * 30.0f;
        }
        

        /// <summary>
        /// True when any sample is within the last 500000 ticks; the count test is always true once
        /// such a sample is found.
        /// </summary>
        public bool IsTouchingScreenAnywhere()
        {
            bool returnValue = false;
            lock (fuzzyTouchPoints)
            {
                foreach (TouchTime fuzzyPoint in fuzzyTouchPoints)
                {
                    if (fuzzyPoint.Time >= GameClock.DTNow - 500000L)
                    {
                        returnValue = fuzzyTouchPoints.Count > 0;
                        break;
                    }
                }
            }
            return returnValue;
        }

        public bool IsTouchingContinueForLoadingScreen(long afterThisTime)
        {
            // Uses the first recorded touch: it must be at or after afterThisTime and its
            // ScreenPoint strictly inside X 106 to 1814 and Y 887 to 1013.
            if (firstTouchTime.Time >= afterThisTime
                && firstTouchTime.ScreenPoint.X > 106 && firstTouchTime.ScreenPoint.X < (1814)
                && firstTouchTime.ScreenPoint.Y > 887 && firstTouchTime.ScreenPoint.Y < (1013))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Suppressed while the smoothed rotation exceeds 0.1 or within 3000000 ticks of a circle
        /// gesture. Over the last 6000000 ticks it follows runs of strictly decreasing
        /// ScreenPoint.Y and reports a swipe when the last run spans more than 200.
        /// </summary>
        public bool ContainsBottomUpTouchGesture()
        {
            if (RotationGestureAmount > .1f || GameClock.DTNow - lastCircleGestureTime < 3000000L)
            {
                return false;
            }

            float maxY = float.MinValue;
            float minY = float.MaxValue;
            bool hasPoint = false;
            float lastY = float.MaxValue;
            lock (fuzzyTouchPoints)
            {
                foreach (TouchTime point in fuzzyTouchPoints)
                {
                    TouchTime p = (TouchTime)point;
                    if (p.Time >= GameClock.DTNow - 6000000L)
                    {
                        hasPoint = true;
                        if (p.ScreenPoint.Y < lastY)
                        {
                            lastY = p.ScreenPoint.Y;
                        }
                        else
                        {
                            // A sample that breaks the run restarts the range at its own Y but
                            // leaves lastY at MaxValue, so the following sample is always accepted
                            // into the new run.
                            maxY = float.MinValue;
                            minY = float.MaxValue;
                            lastY = float.MaxValue;
                        }
                        if (p.ScreenPoint.Y > maxY)
                        {
                            maxY = p.ScreenPoint.Y;
                        }
                        if (p.ScreenPoint.Y < minY)
                        {
                            minY = p.ScreenPoint.Y;
                        }
                    }
                }
            }
            if (maxY == float.MinValue || minY == float.MaxValue)
            {
                return false;
            }
            bool wasUpSwipe = (hasPoint && maxY - minY > 200.0f);
            return wasUpSwipe;
        }
        
        /// <summary>
        /// Mirror of ContainsBottomUpTouchGesture for strictly increasing Y, with lastY starting
        /// and resetting to MinValue.
        /// </summary>
        public bool ContainsTopDownTouchGesture()
        {
            if (RotationGestureAmount > .1f || GameClock.DTNow - lastCircleGestureTime < 3000000L)
            {
                return false;
            }

            float maxY = float.MinValue;
            float minY = float.MaxValue;
            bool hasPoint = false;
            float lastY = float.MinValue;
            lock (fuzzyTouchPoints)
            {
                foreach (TouchTime point in fuzzyTouchPoints)
                {
                    TouchTime p = (TouchTime)point;
                    if (p.Time >= GameClock.DTNow - 6000000L)
                    {
                        hasPoint = true;
                        if (p.ScreenPoint.Y > lastY)
                        {
                            lastY = p.ScreenPoint.Y;
                        }
                        else
                        {
                            maxY = float.MinValue;
                            minY = float.MaxValue;
                            lastY = float.MinValue;
                        }
                        if (p.ScreenPoint.Y > maxY)
                        {
                            maxY = p.ScreenPoint.Y;
                        }
                        if (p.ScreenPoint.Y < minY)
                        {
                            minY = p.ScreenPoint.Y;
                        }
                    }
                }
            }
            if (maxY == float.MinValue || minY == float.MaxValue)
            {
                return false;
            }
            bool wasDownSwipe = (hasPoint && maxY - minY > 200.0f);
            return wasDownSwipe;
        }

        /// <summary>
        /// Turns the number of current samples with X below 640 into a 0 to 1 weight: the count is
        /// clamped to 10 and divided by 10, so 4 samples give 0.4 and 15 give 1; Lerp from 0 to 1
        /// returns that fraction unchanged.
        /// </summary>
        private float GetClampedWeightForFuzzyPointsOnLeftThirdOfScreen()
        {
            int count = 0;
            lock (fuzzyTouchPoints)
            {
                foreach (Object ob in fuzzyTouchPoints)
                {
                    TouchTime point = (TouchTime)ob;
                    if (point.Time >= GameClock.DTNow - StandardCutOffTime && point.ScreenPoint.X < 640.0f)
                    {
                        count++;
                    }
                }
            }
            return MathHelper.Lerp(0.0f, 1.0f, MathHelper.Clamp((float)count, 0.0f, 10.0f) / 10.0f);
        }

        /// <summary>
        /// Same weighting as the left-third method, counting current samples with X above 1280.
        /// </summary>
        private float GetClampedWeightForFuzzyPointsOnRightThirdOfScreen()
        {
            int count = 0;
            lock (fuzzyTouchPoints)
            {
                foreach (Object ob in fuzzyTouchPoints)
                {
                    TouchTime point = (TouchTime)ob;
                    if (point.Time >= GameClock.DTNow - StandardCutOffTime && point.ScreenPoint.X > 1280.0f)
                    {
                        count++;
                    }
                }
            }
            return MathHelper.Lerp(0.0f, 1.0f, MathHelper.Clamp((float)count, 0.0f, 10.0f) / 10.0f);
        }

        /// <summary>
        /// The last current sample in queue order is the newest; returns null when none is within
        /// StandardCutOffTime.
        /// </summary>
        public TouchTime? GetMostRecentTouchPoint()
        {
            TouchTime? mostRecentPoint = null;
            lock (fuzzyTouchPoints)
            {
                foreach (TouchTime point in fuzzyTouchPoints)
                {
                    if (point.Time >= GameClock.DTNow - StandardCutOffTime)
                    {
                        mostRecentPoint = point;
                    }
                }
            }
            return mostRecentPoint;
        }

        /// <summary>
        /// A first touch older than StandardCutOffTime never counts; its coordinates are truncated
        /// to int before the containment test.
        /// </summary>
        public bool IsFirstPointInRectangle(ref Rectangle rectangle)
        {
            if (firstTouchTime.Time < GameClock.DTNow - StandardCutOffTime)
            {
                return false;
            }
            return rectangle.Contains((int)firstTouchTime.ScreenPoint.X, (int)firstTouchTime.ScreenPoint.Y);
        }

        /// <summary>
        /// Circumcenter of three points. Collinear points make both denominators zero and give
        /// infinite or NaN coordinates; the distance check in CalculateRotatingGestureAmount then
        /// rejects the center, because those comparisons are false.
        /// </summary>
        private Vector2 GetCenter(Vector2 v1, Vector2 v2, Vector2 v3)
        {
            return new Vector2(0.5f * ((v1.X * v1.X + v1.Y * v1.Y) * (v3.Y - v2.Y) + (v2.X * v2.X + v2.Y * v2.Y) * (v1.Y - v3.Y) + (v3.X * v3.X + v3.Y * v3.Y) * (v2.Y - v1.Y)) / (v1.X * (v3.Y - v2.Y) + v2.X * (v1.Y - v3.Y) + v3.X * (v2.Y - v1.Y)),
                0.5f * ((v1.X * v1.X + v1.Y * v1.Y) * (v3.X - v2.X) + (v2.X * v2.X + v2.Y * v2.Y) * (v1.X - v3.X) + (v3.X * v3.X + v3.Y * v3.Y) * (v2.X - v1.X)) / (v1.Y * (v3.X - v2.X) + v2.Y * (v1.X - v3.X) + v3.Y * (v2.X - v1.X)));
        }

        /// <summary>
        /// Returns a signed amount in -1 to 1 for circular motion over the last 5000000 ticks, or
        /// 0. Separate passes over the windowed samples estimate the circle center, measure
        /// rotation about it, gauge radius and step size, then scale the rotation by quality
        /// factors.
        /// </summary>
        public float CalculateRotatingGestureAmount()
        {
            bool hasNoTouch = true;
            lock (fuzzyTouchPoints)
            {
                foreach (TouchTime fuzzyPoint in fuzzyTouchPoints)
                {
                    if (fuzzyPoint.Time > GameClock.DTNow - StandardCutOffTime)
                    {
                        hasNoTouch = false;
                        break;
                    }
                }
            }
            if (hasNoTouch)
            {
                return 0.0f;
            }

            Vector2 avg = Vector2.Zero;
            float count = 0.0f;
            float result = 0.0f;

            int maxDT = 5000000;

            //calculate the averages prior to summing
            lock (fuzzyTouchPoints)
            {
                bool hasFirst = true;
                Vector2 firstPoint = Vector2.Zero;
                bool hasSecond = true;
                Vector2 secondPoint = Vector2.Zero;
                foreach (TouchTime touchTime in fuzzyTouchPoints)
                {
                    // Slides a window of three consecutive samples: each triple's circumcenter is
                    // kept if within 1000 units of Drawer.Center and averaged, and result sums the
                    // turning angle between consecutive segments, signed by their 2D cross
                    // product.
                    if (touchTime.Time >= GameClock.DTNow - maxDT && touchTime.Time >= rotationalCrossProductChangeTime)
                    {
                        if (hasFirst)
                        {
                            hasFirst = false;
                            firstPoint = touchTime.ScreenPoint;
                        }
                        else if (hasSecond)
                        {
                            hasSecond = false;
                            secondPoint = touchTime.ScreenPoint;
                        }
                        else
                        {
                            Vector2 thirdPoint = touchTime.ScreenPoint;

                            Vector2 center = GetCenter(firstPoint, secondPoint, thirdPoint);
                            if ((center - Drawer.Center).LengthSquared() < 1000.0f * 1000.0f)
                            {
                                avg += center;
                                count++;
                            }
                            Vector2 v1 = secondPoint - firstPoint;
                            Vector2 v2 = thirdPoint - secondPoint;

                            float angleDifference = RotationHelper.AngleDifference(v1, v2);
                            angleDifference *= Math.Sign(v1.X * v2.Y - v1.Y * v2.X);
                            result += angleDifference;
                            firstPoint = secondPoint;
                            secondPoint = touchTime.ScreenPoint;
                        }
                    }
                }
            }
            // Fewer than three usable centers give no estimate.
            if (count < 3.0f)
            {
                return 0.0f;
            }
            avg /= count;

            float totalChange = 0.0f;
            int lastRotationSign = 0;
            // Starts at -1 so the first nonzero sign counts as no change; any later flip makes the
            // count positive, which zeroes criteriaOne.
            int rotationSignChanges = -1;
            lock (fuzzyTouchPoints)
            {
                bool isFirst = true;
                TouchTime previous = new TouchTime();
                int lastMoveSign = 0;
                bool isFirstComparison = true;
                foreach (TouchTime touchTime in fuzzyTouchPoints)
                {
                    if (touchTime.Time >= GameClock.DTNow - maxDT && touchTime.Time >= rotationalCrossProductChangeTime)
                    {
                        if (isFirst)
                        {
                            previous = touchTime;
                            isFirst = false;
                        }
                        else
                        {
                            Vector2 previousOffset = previous.ScreenPoint - avg;
                            Vector2 currentOffset = touchTime.ScreenPoint - avg;
                            float angleDifference = RotationHelper.AngleDifference(previousOffset, currentOffset);
                            // The sign of the cross product of successive offsets from the center
                            // tells the direction of travel around it.
                            int rotationSign = Math.Sign(previousOffset.X * currentOffset.Y - previousOffset.Y * currentOffset.X);
                            if (rotationSign != lastRotationSign)
                            {
                                lastRotationSign = rotationSign;
                                rotationSignChanges++;
                            }
                            angleDifference *= rotationSign;
                            totalChange += angleDifference;

                            Vector2 move = touchTime.ScreenPoint - previous.ScreenPoint;
                            int moveSign = Math.Sign(previousOffset.X * move.Y - previousOffset.Y * move.X);
                            // When the side of motion flips after the first comparison, samples
                            // before this one are excluded from later calls and this call returns
                            // 0.
                            if (moveSign != lastMoveSign && !isFirstComparison)
                            {
                                rotationalCrossProductChangeTime = touchTime.Time;
                                return 0.0f;
                            }
                            isFirstComparison = false;
                            lastMoveSign = moveSign;
                            previous = touchTime;
                        }
                    }
                }
            }

            float[] distances;
            float averageDistance = 0.0f;
            float numerator = 0.0f;
            float minDistance = float.MaxValue;
            float maxDistance = float.MinValue;
            lock (fuzzyTouchPoints)
            {
                int i = 0;
                // Sized to the whole queue; slots for samples outside the window stay zero.
                distances = new float[fuzzyTouchPoints.Count];
                foreach (TouchTime fuzzyPoint in fuzzyTouchPoints)
                {
                    if (fuzzyPoint.Time >= GameClock.DTNow - maxDT && fuzzyPoint.Time >= rotationalCrossProductChangeTime)
                    {
                        Vector2 distAndDirt = fuzzyPoint.ScreenPoint - avg;
                        float distance = distAndDirt.Length();
                        distances[i++] = distance;
                        averageDistance += distance;
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                        }
                        if (distance > maxDistance)
                        {
                            maxDistance = distance;
                        }
                    }
                }
                // The sum is divided by count, the number of centers accepted in the first pass.
                averageDistance /= count;
                i = 0;
                for (; i < distances.Length; i++)
                {
                    float tmp = distances[i] - averageDistance;
                    numerator += tmp * tmp;
                }
            }
            float averageMove = 0.0f;
            float denominator = 0.0f;
            lock (fuzzyTouchPoints)
            {
                foreach (TouchTime fuzzyPoint in fuzzyTouchPoints)
                {
                    if (fuzzyPoint.Time >= GameClock.DTNow - maxDT && fuzzyPoint.Time >= rotationalCrossProductChangeTime)
                    {
                        // Sums distances over every ordered pair of windowed samples whose second
                        // member is no earlier than the first, including each sample with itself;
                        // n samples with distinct times give n(n+1)/2 pairs.
                        foreach (TouchTime nextFuzzyPoint in fuzzyTouchPoints)
                        {
                            if (nextFuzzyPoint.Time >= GameClock.DTNow - maxDT && nextFuzzyPoint.Time >= rotationalCrossProductChangeTime && nextFuzzyPoint.Time >= fuzzyPoint.Time)
                            {
                                averageMove += (nextFuzzyPoint.ScreenPoint - fuzzyPoint.ScreenPoint).Length();
                                denominator++;
                            }
                        }
                    }
                }
            }
            // A single windowed sample yields one pair, so too few samples return 0 here.
            if (denominator < 3.0f)
            {
                return 0;
            }
            float criteriaOne = 1.0f;
            criteriaOne *= MathHelper.Clamp((averageDistance - 30.0f) / (50.0f - 30.0f), 0.0f, 1.0f);//average distance from center 30-50 between 0 and 1, 0 when below 30 and 1 when above 50
            criteriaOne *= 1.0f - MathHelper.Clamp((averageDistance - 500.0f) / (700.0f - 500.0f), 0.0f, 1.0f);//average distance from the center no more than 500 pixels, no reward for flailing
            criteriaOne *= 1.0f - MathHelper.Clamp((float)rotationSignChanges, 0.0f, 1.0f);//if the direction of rotation has changed, clamp it to zero.
            // Example: an average turn of 0.055 per step gives (0.055 - 0.035) * 25 = 0.5.
            criteriaOne *= MathHelper.Clamp((Math.Abs(result) / count - .035f) * 25.0f, 0.0f, 1.0f);//must have an average angle change of at least .035 between frames
            criteriaOne *= MathHelper.Clamp((averageMove / denominator - 20.0f) / (40.0f - 20.0f), 0.0f, 1.0f);//must have an average point to point distance between 20 and 40 pixels, which means they are moving it beyond mouse jitter but not playing with it too heavily.

            // A quarter turn with full criteria gives 1. Magnitudes below 0.5 are dropped and
            // larger ones reduced by 0.5, then clamped: a half turn (2) becomes 1.5 and clamps to
            // 1, while 0.8 becomes 0.3.
            float doWeUse15 = totalChange * criteriaOne / MathHelper.PiOver2;
            if (Math.Abs(doWeUse15) >= .5f)
            {
                doWeUse15 -= Math.Sign(doWeUse15) * .5f;
            }
            else
            {
                doWeUse15 = 0.0f;
            }
            return MathHelper.Clamp(doWeUse15, -1.0f, 1.0f);
        }
    }
}
