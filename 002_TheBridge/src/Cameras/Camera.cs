/*
 * Follows a target body by easing Position toward setPosition each Update, turns toward a
 * requested direction at a capped rate, and zooms and shifts setPosition so a rotated view
 * rectangle stays inside a bounding circle around AABBCenter while keeping the target in view. The
 * rectangle's corners in viewRectanglePoints are shared scratch state: SetViewRectanglePoints must
 * refresh them before IsCurrentViewValid or IsPlayerPositionValid set the edge flags that
 * MaintainPlayerBounding acts on. During a CinematicCamera run, Update copies its values instead.
 * Each Update then rebuilds the view radius and the static DrawMatrix, and the same rectangle sets
 * spatial sound volume and pan.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.Cameras
{
    /// <summary>
    /// Defines a simple camera class that renders the view with respect to
    /// its position and contains methods for transforming vectors to the
    /// framerate of the camera.
    /// </summary>
    internal class Camera
    {
        public const float DefaultMultiplicativeBuffer = 3f;
        public const float MaxRotationalSpeed = 0.05f;
        /// <summary>
        /// Until this many clock units after the player's LastInVeilTime, Rotate caps turning at
        /// 0.75 of its usual factor unless backtracking.
        /// </summary>
        public const long MoveLag = 30000000L;

        // GAMEPLAY CONSTRAINTS
        private readonly bool[] badEdgeIndices;
        /// <summary>
        /// Edges the target has moved past, set by IsPlayerPositionValid and consumed by
        /// MaintainPlayerBounding.
        /// </summary>
        private readonly bool[] badTargetEdgeIndices;

        private readonly Queue<float> previousDistSqs;
        private readonly tfloat tScale;
        private DynamicBody target;
        private readonly Vector2[] viewRectanglePoints;
        /// <summary>
        /// Per-corner scratch buffers that each check overwrites before use.
        /// </summary>
        private readonly bool[] tempBoolBuffer;
        private readonly float[] tempFloatBuffer;

        public Vector2 AABBCenter;
        /// <summary>
        /// Until GameClock.Now reaches this time, Update skips MaintainBoundingBox.
        /// </summary>
        private long BoundingBoxApplyTime;
        public float BoundingCircleRadius;
        public float CustomViewportMultiplier;
        public bool FlipCameraRotation;
        public bool HubCamera;
        public Vector2 Position;
        /// <summary>
        /// Share of the old Position kept in each non-hub Update; at 0.97 each call closes 3% of
        /// the gap to setPosition.
        /// </summary>
        public float PositionSnapMultiplier;
        /// <summary>
        /// Facing as a direction vector; angle is derived from it by ComputeAngle, so the two must
        /// be updated together.
        /// </summary>
        public Vector2 Rotation;
        private float ViewRadiusSquared;

        public float angle; // angle in world coordinates
        public CinematicCamera cinematics;
        private float circleRadiusSquared;
        public float initialRotation;
        private float initialScale;
        private Vector2 previousTargetPosition;
        /// <summary>
        /// Point that Position eases toward; the bounding pass and ForcePosition move it.
        /// </summary>
        public Vector2 setPosition;

        private Camera()
        {
            CustomViewportMultiplier = 1f;
            previousDistSqs = new Queue<float>();
            HubCamera = false;
            previousTargetPosition = Vector2.Zero;
            cinematics = new CinematicCamera(this);
            BoundingBoxApplyTime = 0;
            Rotation = new Vector2(-1f, 0);
            ComputeAngle();
            tScale = new tfloat(2.5f);
            // Scale writes through tScale, so tScale is created first; initialScale keeps this 2.5
            // as the zoom Reset eases back to.
            Scale = 2.5f;
            initialScale = Scale;
            PositionSnapMultiplier = 0.97f;
            badEdgeIndices = new bool[4];
            badTargetEdgeIndices = new bool[4];
            viewRectanglePoints = new Vector2[4];
            tempBoolBuffer = new bool[viewRectanglePoints.Length];
            tempFloatBuffer = new float[viewRectanglePoints.Length];

            FlipCameraRotation = false;
            for (var i = 0; i < viewRectanglePoints.Length; i++)
                viewRectanglePoints[i] = new Vector2();
        }

        public Camera(Vector2 boundingCircleCenter, float boundingCircleRadius)
            : this()
        {
            AABBCenter = boundingCircleCenter;
            SetBoundingRadius(boundingCircleRadius);
        }

        public float Scale
        {
            get { return tScale.Value; }
            set { tScale.Set(value); }
        }

        /// <summary>
        /// 0.75 times CustomViewportMultiplier; it scales how far SetViewRectanglePoints places the
        /// corners from Position.
        /// </summary>
        public float ViewportFraction
        {
            get { return 3f / 4 * CustomViewportMultiplier; }
        }

        /// <summary>
        /// Rebinds the camera to a new body, restores the starting rotation, eases Scale back to
        /// initialScale, runs one bounding pass, then holds off bounding in Update for the next
        /// 10000000 clock units.
        /// </summary>
        public void Reset(DynamicBody dynamicBody)
        {
            previousDistSqs.Clear();

            PositionSnapMultiplier = 0.97f;
            target = dynamicBody;
            Rotation = RotationHelper.AngleToVector2(initialRotation);
            ComputeAngle();

            tScale.GoTo(initialScale, 1f, TransitionType.Cubic);

            Vector2 pos = Vector2.Zero;


            GetCameraMovePosition(ref pos);

            BoundingBoxApplyTime = GameClock.Now + 10000000L;

            FlipCameraRotation = false;
        }

        /// <summary>
        /// Set the radius through here so circleRadiusSquared, which the containment tests read,
        /// stays in step.
        /// </summary>
        public void SetBoundingRadius(float value)
        {
            BoundingCircleRadius = value;
            circleRadiusSquared = value * value;
        }

        public Vector2 GetTransformedPosition(ref Vector2 position)
        {
            return GetTransformedPosition(ref position, Position, angle, Scale);
        }

        /// <summary>
        /// Object and camera positions are each turned about the origin by the camera angle plus
        /// shake and multiplied by the scale; their difference is shifted by PlayerOffset and
        /// multiplied by Drawer.ScreenRatio. Because shake is added inside, static callers also
        /// follow CameraShaker.
        /// </summary>
        public static Vector2 GetTransformedPosition(ref Vector2 objectPosition, Vector2 cameraPosition, float cameraAngle, float cameraScale)
        {
            cameraAngle += CameraShaker.RotationDisplacement;
            cameraPosition += CameraShaker.PositionDisplacement;

            return (RotationHelper.AngleToVector2(RotationHelper.Vector2ToAngle(objectPosition.X, objectPosition.Y) + cameraAngle)
                    * (objectPosition.Length() * cameraScale)
                    - RotationHelper.AngleToVector2(RotationHelper.Vector2ToAngle(cameraPosition.X, cameraPosition.Y) + cameraAngle)
                      *
                      (cameraPosition.Length() * cameraScale) + PlayerOffset)
                   * Drawer.ScreenRatio;
        }

        public float GetTransformedRotation(float angle)
        {
            angle += CameraShaker.RotationDisplacement;
            return this.angle + angle;
        }

        public float GetTransformedScale(float scale)
        {
            return (scale * Scale * Drawer.ScreenRatio);
        }

        private bool ShouldIgnoreBoundingBox()
        {
            return !cinematics.IsDone() || GameClock.Now < BoundingBoxApplyTime;
        }

        /// <summary>
        /// Adding TwoPi before the modulo brings angles between -2π and 0 into [0, 2π).
        /// </summary>
        public void ComputeAngle()
        {
            angle = ((RotationHelper.Vector2ToAngle(Rotation.X, Rotation.Y) + MathHelper.TwoPi) % MathHelper.TwoPi);
        }

        public void Rotate(Vector2 target)
        {
            // Inverting the direction makes the camera turn toward the opposite side.
            if (FlipCameraRotation)
                target *= -1;
            Rotate(ref target);
        }

        public void Rotate(ref Vector2 target)
        {
            // The target angle is 3π/2 minus the direction's angle, wrapped into [0, 2π).
            var targetAngle = ((3 * MathHelper.PiOver2 - RotationHelper.Vector2ToAngle(target.X, target.Y) +
                                MathHelper.TwoPi) % MathHelper.TwoPi);
            var changeAngle = 0f;

            // Factor of 1 once the player left the veil more than MoveLag ago or while
            // backtracking, otherwise 0.75, times the backtrack speed; while backtracking the cap
            // uses the fifth root of this factor.
            var hyperparameter = (GameWorld.player.LastInVeilTime + MoveLag < GameClock.BacktrackNow 
            || TimeBacktracker.IsActive() ? 1f : 0.75f) * TimeBacktracker.GetBacktrackSpeed();
            var LocalMaxRotationalSpeed = (MaxRotationalSpeed * (TimeBacktracker.IsActive() ? (float) Math.Pow(hyperparameter, 1 / 5f) : hyperparameter));
            
            // The first two branches catch targets more than π away across the 0/2π seam and turn
            // the short way round. Example: angle 0.1 and target 6.2 give -(0.1 + 2π - 6.2) ≈
            // -0.18, clamped to -0.05 when the cap is 0.05.
            if (angle < MathHelper.Pi && targetAngle > MathHelper.Pi && targetAngle - angle >= MathHelper.Pi)
                changeAngle = MathHelper.Clamp(-(angle + MathHelper.TwoPi - targetAngle), -LocalMaxRotationalSpeed,
                                               LocalMaxRotationalSpeed);
            else if (angle > MathHelper.Pi && targetAngle < MathHelper.Pi && angle - targetAngle >= MathHelper.Pi)
                changeAngle = MathHelper.Clamp(targetAngle + MathHelper.TwoPi - angle, -LocalMaxRotationalSpeed, LocalMaxRotationalSpeed);
            else
                changeAngle = MathHelper.Clamp(targetAngle - angle, -LocalMaxRotationalSpeed, LocalMaxRotationalSpeed);

            // Rebuilding the vector from the new angle and rerunning ComputeAngle keeps angle
            // wrapped into [0, 2π).
            Rotation = RotationHelper.AngleToVector2(angle + changeAngle);
            ComputeAngle();
        }

        private void MaintainBoundingBox()
        {
            SetViewRectanglePoints();

            // Squared length of the edge from corner 1 to corner 2.
            float xDifferenceAbs = viewRectanglePoints[1].X - viewRectanglePoints[2].X;
            float yDifferenceAbs = viewRectanglePoints[1].Y - viewRectanglePoints[2].Y;
            float viewportWidthHeightSq = xDifferenceAbs * xDifferenceAbs + yDifferenceAbs * yDifferenceAbs;

            // If that edge is longer than the circle's diameter, Scale grows by their ratio;
            // corner distance varies as 1/Scale, so the edge then equals the diameter. Example: an
            // edge of 3000 with radius 1000 multiplies Scale by 1.5.
            if (viewportWidthHeightSq > BoundingCircleRadius * BoundingCircleRadius * 4)
                Scale *= (float)Math.Sqrt(viewportWidthHeightSq) / (2 * BoundingCircleRadius);

            // Corners depend on Scale, so they are rebuilt before the validity test.
            SetViewRectanglePoints();

            if (!IsCurrentViewValid() && AllowPlayerBounding())
                MaintainPlayerBounding();
        }

        /// <summary>
        /// Only while the target is inside the bounding circle, moves setPosition once for each
        /// flagged target edge; moves from several flagged edges add up.
        /// </summary>
        public void MaintainPlayerBounding()
        {
            if (target == null)
                return;
            if ((target.body.Position - AABBCenter).LengthSquared() <= circleRadiusSquared)
            {
                Vector2 cameraTarget = GetTargetAverage();
                for (int i = 0; i < badTargetEdgeIndices.Length; i++)
                {
                    if (badTargetEdgeIndices[i])
                    {
                        int nextIndex = (i + 1) % viewRectanglePoints.Length;
                        float edgeX = viewRectanglePoints[nextIndex].X - viewRectanglePoints[i].X;
                        float edgeY = viewRectanglePoints[nextIndex].Y - viewRectanglePoints[i].Y;
                        // Where the target's foot point falls along edge i, with 0 at corner i and
                        // 1 at the next corner.
                        float projectionScalar = ((cameraTarget.X - viewRectanglePoints[i].X) * edgeX +
                                                  (cameraTarget.Y - viewRectanglePoints[i].Y) * edgeY) /
                                                 (edgeX * edgeX + edgeY * edgeY);
                        edgeX = viewRectanglePoints[i].X + projectionScalar * edgeX - cameraTarget.X;
                        edgeY = viewRectanglePoints[i].Y + projectionScalar * edgeY - cameraTarget.Y;
                        var cameraMoveVector = Vector2.Zero;

                        // Foot on the segment: move by the vector from the foot point to the
                        // target.
                        if (0 <= projectionScalar && projectionScalar <= 1)
                        {
                            cameraMoveVector.X = -edgeX;
                            cameraMoveVector.Y = -edgeY;
                        }
                        else
                        {
                            // Foot off the segment: move by the vector from whichever end corner
                            // is closer to the target; projectionScalar is reused here as the
                            // distance to corner i.
                            edgeX = viewRectanglePoints[i].X - cameraTarget.X;
                            edgeY = viewRectanglePoints[i].Y - cameraTarget.Y;
                            cameraMoveVector.X = -edgeX;
                            cameraMoveVector.Y = -edgeY;
                            projectionScalar = (float) Math.Sqrt(edgeX * edgeX + edgeY * edgeY);
                            edgeX = viewRectanglePoints[nextIndex].X - cameraTarget.X;
                            edgeY = viewRectanglePoints[nextIndex].Y - cameraTarget.Y;
                            float distance2 = (float) Math.Sqrt(edgeX * edgeX + edgeY * edgeY);
                            if (distance2 < projectionScalar)
                            {
                                cameraMoveVector.X = -edgeX;
                                cameraMoveVector.Y = -edgeY;
                            }
                        }
                        setPosition += cameraMoveVector;
                    }
                }
            }
        }

        public void SetViewRectanglePoints()
        {
            SetViewRectanglePoints(ViewportFraction);
        }

        /// <summary>
        /// Corners lie on a circle of radius fraction * 1101.4536 / Scale around Position, starting
        /// 0.5124 rad past -angle; each pair of alternating steps adds up to π, so the four points
        /// close a full turn as a rectangle turned with the camera. Example: fraction 0.75 and
        /// Scale 2.5 give a radius of about 330.4.
        /// </summary>
        public void SetViewRectanglePoints(float fraction)
        {
            float currentX = Position.X;
            float currentY = Position.Y;
            float currentAngle = -angle + 0.512389489335571f;
            for (int i = 0; i < 4; i++)
            {
                float distanceToEdgeTimesRatio = fraction * 1101.4536f / Scale;
                viewRectanglePoints[i].X = currentX + (float) Math.Cos(currentAngle) * distanceToEdgeTimesRatio;
                viewRectanglePoints[i].Y = currentY + (float) Math.Sin(currentAngle) * distanceToEdgeTimesRatio;
                if (i % 2 == 0)
                    currentAngle -= 1.024778978671142f;
                else
                    currentAngle -= 2.116813549737287f;
            }
        }

        /// <summary>
        /// Returns true only when no edge flag is set. The corners must be current, so
        /// SetViewRectanglePoints runs first.
        /// </summary>
        public bool IsCurrentViewValid()
        {
            badEdgeIndices[0] = badEdgeIndices[1] = badEdgeIndices[2] = badEdgeIndices[3] = false;
            // Holds the squared radius, compared with squared distances.
            float radius = circleRadiusSquared;
            for (int i = 0; i < viewRectanglePoints.Length; i++)
            {
                tempBoolBuffer[i] = false;

                Vector2 corner = viewRectanglePoints[i] - AABBCenter;
                if (corner.LengthSquared() > radius)
                    tempBoolBuffer[i] = true;
            }

            for (int i = 0; i < viewRectanglePoints.Length; i++)
            {
                int nextIndex = (i + 1) % viewRectanglePoints.Length;
                // An edge with either corner inside the circle is never flagged; with both corners
                // outside, it still passes if the circle centre projects onto it at a point within
                // the circle.
                if ((tempBoolBuffer[i] && tempBoolBuffer[nextIndex]))
                {
                    float boundingEdgeX = viewRectanglePoints[nextIndex].X - viewRectanglePoints[i].X;
                    float boundingEdgeY = viewRectanglePoints[nextIndex].Y - viewRectanglePoints[i].Y;
                    float projectionScalar = ((AABBCenter.X - viewRectanglePoints[i].X) * boundingEdgeX +
                                              (AABBCenter.Y - viewRectanglePoints[i].Y) * boundingEdgeY) /
                                             (boundingEdgeX * boundingEdgeX + boundingEdgeY * boundingEdgeY);
                    if (projectionScalar >= 0 && projectionScalar <= 1)
                    {
                        boundingEdgeX = viewRectanglePoints[i].X + projectionScalar * boundingEdgeX - AABBCenter.X;
                        boundingEdgeY = viewRectanglePoints[i].Y + projectionScalar * boundingEdgeY - AABBCenter.Y;
                        if (boundingEdgeX * boundingEdgeX + boundingEdgeY * boundingEdgeY <= radius)
                            continue;
                    }
                    badEdgeIndices[i] = true;
                }
            }

            // Target flags are cleared on every call and refilled only when no cinematic is
            // running.
            badTargetEdgeIndices[0] = badTargetEdgeIndices[1] = badTargetEdgeIndices[2] = badTargetEdgeIndices[3] = false;
            if (AllowPlayerBounding())
                IsPlayerPositionValid();
            return !(badEdgeIndices[0] || badEdgeIndices[1] || badEdgeIndices[2] || badEdgeIndices[3] ||
                     badTargetEdgeIndices[0] || badTargetEdgeIndices[1] || badTargetEdgeIndices[2] ||
                     badTargetEdgeIndices[3]);
        }

        /// <summary>
        /// Stores the squared distance from the target to the line through each edge in
        /// tempFloatBuffer[i], and marks index i+1 in tempBoolBuffer when the foot point on edge i
        /// falls off the segment. Among the marked indices, the one with the largest stored
        /// distance is chosen, and the edge two steps on, the opposite side of the rectangle, is
        /// flagged. Nothing is flagged when every foot point lands on its segment.
        /// </summary>
        public void IsPlayerPositionValid()
        {
            bool fullFail = false;
            for (int i = 0; i < tempBoolBuffer.Length; i++)
                tempBoolBuffer[i] = false;

            for (int i = 0; i < viewRectanglePoints.Length; i++)
            {
                int nextIndex = (i + 1) % viewRectanglePoints.Length;
                float boundingEdgeX = viewRectanglePoints[nextIndex].X - viewRectanglePoints[i].X;
                float boundingEdgeY = viewRectanglePoints[nextIndex].Y - viewRectanglePoints[i].Y;
                float projectionScalar = ((target.body.Position.X - viewRectanglePoints[i].X) * boundingEdgeX +
                                          (target.body.Position.Y - viewRectanglePoints[i].Y) * boundingEdgeY) /
                                         (boundingEdgeX * boundingEdgeX + boundingEdgeY * boundingEdgeY);
                boundingEdgeX = viewRectanglePoints[i].X + projectionScalar * boundingEdgeX - target.body.Position.X;
                boundingEdgeY = viewRectanglePoints[i].Y + projectionScalar * boundingEdgeY - target.body.Position.Y;
                tempFloatBuffer[i] = boundingEdgeX * boundingEdgeX + boundingEdgeY * boundingEdgeY;

                if (!(0 <= projectionScalar && projectionScalar <= 1))
                {
                    tempBoolBuffer[nextIndex] = true;
                    fullFail = true;
                }
            }

            if (fullFail)
            {
                float max = float.MinValue;
                int maxIndex = -1;
                for (int i = 0; i < tempBoolBuffer.Length; i++)
                    if (tempBoolBuffer[i] && tempFloatBuffer[i] > max)
                    {
                        max = tempFloatBuffer[i];
                        maxIndex = i;
                    }
                if (maxIndex != -1)
                    badTargetEdgeIndices[(maxIndex + 2) % badTargetEdgeIndices.Length] = true;
            }
        }

        /// <summary>
        /// Rebuilds the shared corners at fraction 1.1, wider than the default 0.75, so later users
        /// of viewRectanglePoints must rebuild them. The point counts as inside when its projection
        /// onto every edge lands between that edge's corners, which for a rectangle means it lies
        /// within it.
        /// </summary>
        public bool ContainsPointInBufferedViewRectangle(Vector2 worldPoint)
        {
            SetViewRectanglePoints(11f / 10);
            for (int i = 0; i < viewRectanglePoints.Length; i++)
            {
                int nextIndex = (i + 1) % viewRectanglePoints.Length;
                float boundingEdgeX = viewRectanglePoints[nextIndex].X - viewRectanglePoints[i].X;
                float boundingEdgeY = viewRectanglePoints[nextIndex].Y - viewRectanglePoints[i].Y;
                float projectionScalar = ((worldPoint.X - viewRectanglePoints[i].X) * boundingEdgeX +
                                          (worldPoint.Y - viewRectanglePoints[i].Y) * boundingEdgeY) /
                                         (boundingEdgeX * boundingEdgeX + boundingEdgeY * boundingEdgeY);
                boundingEdgeX = viewRectanglePoints[i].X + projectionScalar * boundingEdgeX - worldPoint.X;
                boundingEdgeY = viewRectanglePoints[i].Y + projectionScalar * boundingEdgeY - worldPoint.Y;

                if (!(0 <= projectionScalar && projectionScalar <= 1))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Volume is 1 inside the view rectangle. Outside, it uses the smallest distance to an edge
        /// whose foot point lies on its segment and falls linearly to 0. Example: 320 units out at
        /// Scale 2.5 gives 1 - 320 * 2.5 / 1600 = 0.5; from 640 units on it is 0.
        /// </summary>
        public float GetRelativeVolume(ref Vector2 worldPoint)
        {
            SetViewRectanglePoints();
            bool fullFail = false;
            float min = float.MaxValue;
            for (int i = 0; i < viewRectanglePoints.Length; i++)
            {
                int nextIndex = (i + 1) % viewRectanglePoints.Length;
                float boundingEdgeX = viewRectanglePoints[nextIndex].X - viewRectanglePoints[i].X;
                float boundingEdgeY = viewRectanglePoints[nextIndex].Y - viewRectanglePoints[i].Y;
                float projectionScalar = ((worldPoint.X - viewRectanglePoints[i].X) * boundingEdgeX +
                                          (worldPoint.Y - viewRectanglePoints[i].Y) * boundingEdgeY) /
                                         (boundingEdgeX * boundingEdgeX + boundingEdgeY * boundingEdgeY);
                boundingEdgeX = viewRectanglePoints[i].X + projectionScalar * boundingEdgeX - worldPoint.X;
                boundingEdgeY = viewRectanglePoints[i].Y + projectionScalar * boundingEdgeY - worldPoint.Y;
                float distSq = boundingEdgeX * boundingEdgeX + boundingEdgeY * boundingEdgeY;

                if (0 <= projectionScalar && projectionScalar <= 1)
                {
                    if (distSq < min)
                        min = distSq;
                }
                else
                    fullFail = true;
            }

            if (!fullFail)
                return 1;

            
                // No foot point landed on its segment, so the nearest corner's distance is used
                // instead.
                if (min == float.MaxValue)
                    for (int i = 0; i < viewRectanglePoints.Length; i++)
                    {
                        var tValue = (viewRectanglePoints[i] - worldPoint).LengthSquared();
                        if (tValue < min)
                            min = tValue;
                    }

            return 1- MathHelper.Clamp(
                (float) Math.Sqrt(min) * Scale / 1600, 0, 1);
        }

        /// <summary>
        /// Pan in [-0.5, 0.5], negated when Drawer.MirrorScreen is set. dLeft and dRight are
        /// distances to the lines of edges 0 and 2. When the point projects within edges 1 and 3 it
        /// lies between those lines, and the pan slides linearly: dRight three times dLeft gives
        /// 0.5 * (-1 + 1.5) = 0.25, equal distances give 0. Outside that band the pan goes fully
        /// toward the larger distance.
        /// </summary>
        public float GetHorizontalPan(ref Vector2 worldPoint)
        {
            float musicMultiplier = Drawer.MirrorScreen ? -1f : 1f;
            musicMultiplier *= 0.5f;

            SetViewRectanglePoints();
            bool b = false;
            float dLeft = 0, dRight = 0;
            for (int i = 0; i < viewRectanglePoints.Length; i++)
            {
                int nextIndex = (i + 1) % viewRectanglePoints.Length;
                float boundingEdgeX = viewRectanglePoints[nextIndex].X - viewRectanglePoints[i].X;
                float boundingEdgeY = viewRectanglePoints[nextIndex].Y - viewRectanglePoints[i].Y;
                float projectionScalar = ((worldPoint.X - viewRectanglePoints[i].X) * boundingEdgeX +
                                          (worldPoint.Y - viewRectanglePoints[i].Y) * boundingEdgeY) /
                                         (boundingEdgeX * boundingEdgeX + boundingEdgeY * boundingEdgeY);

                if (i == 1 || i == 3)
                    if (!(0 <= projectionScalar && projectionScalar <= 1))
                    {
                        b = true;
                    }
                if (i == 2)
                {
                    boundingEdgeX = viewRectanglePoints[i].X + projectionScalar * boundingEdgeX - worldPoint.X;
                    boundingEdgeY = viewRectanglePoints[i].Y + projectionScalar * boundingEdgeY - worldPoint.Y;
                    dRight = (float) Math.Sqrt(boundingEdgeX * boundingEdgeX + boundingEdgeY * boundingEdgeY);
                }
                else if (i == 0)
                {
                    boundingEdgeX = viewRectanglePoints[i].X + projectionScalar * boundingEdgeX - worldPoint.X;
                    boundingEdgeY = viewRectanglePoints[i].Y + projectionScalar * boundingEdgeY - worldPoint.Y;
                    dLeft = (float) Math.Sqrt(boundingEdgeX * boundingEdgeX + boundingEdgeY * boundingEdgeY);
                }
            }
            if (!b)
                return musicMultiplier*(-1 + 2 * (dRight/(dRight + dLeft)));

            if (dRight > dLeft)
                return musicMultiplier;
            else
                return -musicMultiplier;
        }
        /// <summary>
        /// Volume and pan both come from where the point sits relative to the view rectangle.
        /// </summary>
        public Audio.AudioManager.SoundInformation? PlaySpatialSound(bool returnObject, Vector2 worldPoint, Audio.Enums.SoundType soundName, float baseVolume, float pitch)
        {
            return GameWorld.audioManager.PlaySound(returnObject, soundName, baseVolume * GetRelativeVolume(ref worldPoint), pitch, GetHorizontalPan(ref worldPoint));
        }

        public bool IsCinematicCameraRunning()
        {
            return !cinematics.IsDone();
        }

        /// <summary>
        /// True once the player has left the Beginning, BeingDrawn and WakingUp states; until then
        /// Update also copies the cinematic rotation.
        /// </summary>
        private bool IsCinematicCameraDoneWithPlayerZoom()
        {
            return GameWorld.player.state != PlayerState.Beginning && GameWorld.player.state != PlayerState.BeingDrawn &&
                   GameWorld.player.state != PlayerState.WakingUp;
        }

        public void ForceSetTargetPosition()
        {
            if (target != null)
                setPosition = target.body.Position;
        }

        public void ForcePosition(float x, float y)
        {
            setPosition.X = x;
            setPosition.Y = y;
        }

        private void CalculateViewRadius()
        {
            SetViewRectanglePoints();

            // Corners 0 and 2 are opposite, so this is the squared diagonal; dividing by 4 *
            // fraction² cancels the fraction, and times 9 makes the radius 3 * 1101.4536 / Scale,
            // about 1321.7 at Scale 2.5.
            ViewRadiusSquared = (viewRectanglePoints[0] - viewRectanglePoints[2]).LengthSquared() / (4f * ViewportFraction * ViewportFraction);
            ViewRadiusSquared *= 9f;
        }

        /// <summary>
        /// ViewRadiusSquared is refreshed on every Update.
        /// </summary>
        public bool IsInRange(ref Vector2 position)
        {
            var dX = position.X - Position.X;
            var dY = position.Y - Position.Y;

            if (dX * dX + dY * dY <= ViewRadiusSquared)
                return true;

            return false;
        }

        public bool IsInRange(Vector2 position)
        {
            return IsInRange(ref position);
        }

        /// <summary>
        /// Tracking runs unless this is a hub camera with no cinematic, in which case setPosition
        /// is left as it is. Afterwards Position eases or snaps to setPosition, and the view radius
        /// and DrawMatrix are rebuilt.
        /// </summary>
        public void Update()
        {
            if (!HubCamera || IsCinematicCameraRunning())
            {
                if (!IsCinematicCameraRunning())
                {
                    var average = GetTargetAverage();
                    setPosition = average;

                    tScale.Update();
                    // Replaces the target position just stored with a blend of Position and
                    // AABBCenter, so outside a cinematic the move toward the target comes from
                    // MaintainPlayerBounding.
                    ComputedForcedPosition();
                    if (!ShouldIgnoreBoundingBox())
                        MaintainBoundingBox();
                }
                else
                {
                    setPosition = cinematics.Position;
                    if (!IsCinematicCameraDoneWithPlayerZoom())
                    {
                        // Writing both Rotation and angle keeps them in step without ComputeAngle.
                        Rotation = RotationHelper.AngleToVector2(cinematics.Rotation);
                        angle = cinematics.Rotation;
                    }

                    Scale = cinematics.Scale;
                    // Stores the cinematic zoom as the level Reset eases back to.
                    initialScale = Scale;
                }

                previousTargetPosition.X = Position.X;
                previousTargetPosition.Y = Position.Y;

                cinematics.Update();
            }

            if (!HubCamera)
                Position = PositionSnapMultiplier * Position + (1 - PositionSnapMultiplier) * setPosition;
            else
                Position = setPosition;

            CalculateViewRadius();
            CalculateMatrix();
        }

        /// <summary>
        /// Static, so it is shared by all cameras and set by whichever calls CalculateMatrix last.
        /// </summary>
        public static Matrix DrawMatrix = Matrix.Identity;

        public static Vector2 PlayerOffset = new Vector2(960, 540);

        /// <summary>
        /// The factor runs from 0 at Scale 1 to 1 at Scale 2.5; Scale 1.75 gives 0.5, placing
        /// setPosition halfway between Position and AABBCenter. Without a target, or for a hub
        /// camera, the factor stays 1 and setPosition equals Position.
        /// </summary>
        private void ComputedForcedPosition()
        {
            if (!IsCinematicCameraRunning())
            {
                float factor = 1f;
                if (target != null && !HubCamera)
                    factor = MathHelper.Clamp((Scale - 1f) / 1.5f, 0f, 1f);
                setPosition = Position * factor +
                                               AABBCenter*(1 - factor);
            }
        }

        public void CalculateMatrix()
        {
            var position = Position + CameraShaker.PositionDisplacement;
            var tempangle = angle + CameraShaker.RotationDisplacement;

            // Applied left to right: move the shaken camera position to the origin, rotate, scale,
            // then move to the viewport centre.
            DrawMatrix = Matrix.CreateTranslation(-position.X * Drawer.ScreenRatio, -position.Y * Drawer.ScreenRatio, 0) *
                         Matrix.CreateRotationZ(tempangle) * Matrix.CreateScale(Scale, Scale, 1f) *
                         Matrix.CreateTranslation(GameWorld.graphics.Viewport.Width / 2,
                                                  GameWorld.graphics.Viewport.Height / 2f, 0);
        }
        private bool AllowPlayerBounding()
        {
            return (!IsCinematicCameraRunning());
        }

        #region UTILITIES

        /// <summary>
        /// With no target this ends at Vector2.Zero.
        /// </summary>
        private Vector2 GetTargetAverage()
        {
            if (target != null)
                return target.body.Position;

            int count = 0;
            Vector2 accumulator = Vector2.Zero;

            if (target != null && target.body != null)
            {
                count++;
                accumulator += target.body.Position;
            }
            if (count > 0)
                return accumulator/count;

            return Vector2.Zero;
        }

        #endregion

        /// <summary>
        /// One full bounding pass for Reset: validate and bound the view, rebuild the corners,
        /// recheck only the target edges, then move setPosition toward the target.
        /// </summary>
        private void GetCameraMovePosition(ref Vector2 position)
        {
            SetViewRectanglePoints();

            IsCurrentViewValid();

            MaintainBoundingBox();

            SetViewRectanglePoints();
            badTargetEdgeIndices[0] = badTargetEdgeIndices[1] = badTargetEdgeIndices[2] =
                                                                badTargetEdgeIndices[3] = false;
            IsPlayerPositionValid();

            MaintainPlayerBounding();
        }
    }
}
