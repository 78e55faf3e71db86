using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TheBridge.GameElements;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.Levels;

namespace TheBridge.Cameras
{
    /// <summary>
    /// A level's opening camera path: keyframes joined by CameraMovement segments, played in game
    /// time once Run is called. The fourth value of each keyframe is the seconds taken to reach it
    /// from the one before. When the move into keyframe DoorUnlockFrame begins, the level's first
    /// door plays its unlock; its second door does so SecondDoorUnlockFrameDifference keyframes later.
    /// </summary>
    internal class CinematicCamera
    {
        private readonly Camera owner;
        private readonly List<CameraMovement> movements = new List<CameraMovement>();
        private int current;
        private bool isRunning;
        private float lastRotation, lastScale;
        private Vector2 lastPosition;

        public int DoorUnlockFrame = -1;
        public int SecondDoorUnlockFrameDifference = -1;
        public Vector2 Position;
        public float Rotation;
        public float Scale;

        public CinematicCamera(Camera owner)
        {
            this.owner = owner;
        }

        public int Count { get; private set; }

        public void Add(Vector2 position, float rotation, float scale, float initialPause)
        {
            if (Count == 0)
            {
                Position = position;
                Rotation = rotation;
                Scale = scale;
            }
            else
            {
                movements.Add(new CameraMovement(lastPosition, lastRotation, lastScale, position, rotation, scale, initialPause));
            }
            lastPosition = position;
            lastRotation = rotation;
            lastScale = scale;
            Count++;
        }

        /// <summary>
        /// Playback begins on the next Update, so time spent loading the level is not counted.
        /// </summary>
        public void Run()
        {
            current = -1;
            isRunning = movements.Count > 0;
        }

        /// <summary>
        /// True when never run, empty, or played to the end.
        /// </summary>
        public bool IsDone()
        {
            return !isRunning;
        }

        public void ForceDone()
        {
            if (!isRunning)
                return;
            for (int i = current + 1; i < movements.Count; i++)
                TryUnlockDoors(i + 1);
            Position = lastPosition;
            Rotation = lastRotation;
            Scale = lastScale;
            current = movements.Count;
            isRunning = false;
        }

        public void Update()
        {
            if (!isRunning)
                return;
            if (current < 0 || movements[current].HasCompleted)
            {
                current++;
                if (current == movements.Count)
                {
                    Position = lastPosition;
                    isRunning = false;
                    return;
                }
                movements[current].Start();
                TryUnlockDoors(current + 1);
            }
            CameraMovement movement = movements[current];
            movement.Update();
            Position = movement.Position.Value;
            Rotation = movement.Rotation.Value;
            Scale = movement.Scale.Value;
        }

        /// <summary>
        /// The share of the whole path's time played so far, 0 to 1.
        /// </summary>
        public float GetPercentageDone()
        {
            if (movements.Count == 0 || (!isRunning && current >= movements.Count))
                return 1f;
            float total = 0f, done = 0f;
            for (int i = 0; i < movements.Count; i++)
            {
                total += movements[i].duration;
                if (i < current || movements[i].HasCompleted)
                    done += movements[i].duration;
                else if (i == current)
                    done += movements[i].duration * movements[i].Scale.GetPercentageDone();
            }
            return total > 0f ? done / total : (isRunning ? 0f : 1f);
        }

        private void TryUnlockDoors(int keyframe)
        {
            if (DoorUnlockFrame < 0 || (keyframe != DoorUnlockFrame && (SecondDoorUnlockFrameDifference < 0 || keyframe != DoorUnlockFrame + SecondDoorUnlockFrameDifference)))
                return;
            Level level = FindLevel();
            if (level == null)
                return;
            int goalIndex = keyframe == DoorUnlockFrame ? 0 : 1;
            for (int i = 0; i < level.LevelObjects.Count; i++)
            {
                Goal goal = level.LevelObjects[i] as Goal;
                if (goal != null && goalIndex-- == 0)
                {
                    goal.SetAllowAnimationTrue();
                    return;
                }
            }
        }

        private Level FindLevel()
        {
            for (int i = 0; GameWorld.screens != null && i < GameWorld.screens.Count; i++)
            {
                Level level = GameWorld.screens[i] as Level;
                if (level != null && level.camera == owner)
                    return level;
            }
            Level playerLevel = GameWorld.player != null ? GameWorld.player.level : null;
            return playerLevel != null && playerLevel.camera == owner ? playerLevel : null;
        }
    }
}
