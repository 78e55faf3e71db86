/*
 * Snapshot node for a key. It holds the key's transparency and its position transition: the
 * previous and target points, whether the transition is running and the fraction done of its X
 * component. It also holds the picked-up flag and the layer depth saved before pickup. Reset
 * stamps the node with GameClock.BacktrackNow, and Equals decides whether a fresh snapshot is
 * needed.
 */
namespace TheBridge.Clock
{
    using TheBridge.LevelObjects.PhysicalObjects;
    using Microsoft.Xna.Framework;
    using System;

    internal class KeyBacktrackState
    {
        public bool HasBeenPickedUp;
        public bool IsPositionTransitioning;
        public float LayerDepthBeforeGettingPickedUp;
        public KeyBacktrackState Next;
        public long TimeStamp;
        /// <summary>
        /// Only the X component's fraction done is recorded and compared; Y is not checked
        /// separately.
        /// </summary>
        public float TransitionDonePercent;
        public Vector2 TransitionPrevious;
        public Vector2 TransitionTarget;
        public float Transparency;

        public void Reset(float transparency, bool isPositionTransitioning, Vector2 transitionPrevious, Vector2 transitionTarget, float transitionDonePercent, bool hasBeenPickedUp, float layerDepthBeforeGettingPickedUp)
        {
            this.TimeStamp = GameClock.BacktrackNow;
            this.Transparency = transparency;
            this.IsPositionTransitioning = isPositionTransitioning;
            this.TransitionPrevious = transitionPrevious;
            this.TransitionTarget = transitionTarget;
            this.TransitionDonePercent = transitionDonePercent;
            this.HasBeenPickedUp = hasBeenPickedUp;
            this.LayerDepthBeforeGettingPickedUp = layerDepthBeforeGettingPickedUp;
        }

        public bool Equals(Key key)
        {
            // The fraction done may differ by less than 0.02, but a live value of exactly 0 or
            // exactly 1 matches only a stored 0 or 1: a stored 0.99 against a live 1 differs, so
            // the transition's endpoints always get their own node. Every other field must match
            // exactly, with points compared through Vector2.Equals.
            return ((((this.Transparency == key.transparency) && (this.IsPositionTransitioning == key.transitionPosition.IsTransitioning)) && (((this.TransitionPrevious.Equals(key.transitionPosition.Previous) && this.TransitionTarget.Equals(key.transitionPosition.Target)) && (Math.Abs(this.TransitionDonePercent - key.transitionPosition.X.GetPercentageDone()) < 0.02f)) && ((((key.transitionPosition.X.GetPercentageDone() != 0f) || (this.TransitionDonePercent == 0f)) && ((key.transitionPosition.X.GetPercentageDone() != 1f) || (this.TransitionDonePercent == 1f))) && (this.HasBeenPickedUp == key.HasBeenPickedUp)))) && (this.LayerDepthBeforeGettingPickedUp == key.layerDepthBeforePickedUp));
        }
    }
}
