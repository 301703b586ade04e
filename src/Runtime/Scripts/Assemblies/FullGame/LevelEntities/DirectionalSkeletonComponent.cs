/*
 * Shows one of three Spine skeletons (front, back, side) for an entity by enabling only the active
 * one's renderer, and picks among them from a facing direction. The active skeleton defaults
 * lazily to the front one on first access and is reset to front when pooled. Each switch hides the
 * previous skeleton's renderer before showing the new one.
 */
using System.Collections.Generic;
using BravoNo;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Networking;

public class DirectionalSkeletonComponent : EntityComponent {
    public SkeletonAnimation frontSkeleton;
    public SkeletonAnimation backSkeleton;
    public SkeletonAnimation sideSkeleton;

    private SkeletonAnimation _activeSkeleton;

    /// <summary>
    /// Reading this selects the front skeleton if none is active yet.
    /// </summary>
    public SkeletonAnimation activeSkeleton {
        get {
            if (this._activeSkeleton == null) {
                this.SetToFrontSkeleton();
            }

            return this._activeSkeleton;
        }
    }

    /// <summary>
    /// Reads the backing field directly, so it returns "none" before any skeleton is set.
    /// </summary>
    public string activeSkeletonName {
        get {
            if (this._activeSkeleton == this.frontSkeleton) return "front";
            if (this._activeSkeleton == this.backSkeleton) return "back";
            if (this._activeSkeleton == this.sideSkeleton) return "side";
            return "none";
        }
    }

    /// <summary>
    /// Yields all three in front, back, side order, including unassigned ones.
    /// </summary>
    public IEnumerable<SkeletonAnimation> skeletons {
        get {
            yield return this.frontSkeleton;
            yield return this.backSkeleton;
            yield return this.sideSkeleton;
        }
    }

    // <Override>
    public override void OnPool () {
        base.OnPool();
        // Pooled entities start facing front again.
        this.SetToFrontSkeleton();
    }
    // </Override>

    private void SetSkeletonDisplay(SkeletonAnimation skeletonAnimation) {
        // Same skeleton: no renderer changes.
        if (this._activeSkeleton == skeletonAnimation) {
            return;
        }

        // Null only before the first switch.
        if (this._activeSkeleton != null) {
            this._activeSkeleton.GetComponent<Renderer>().enabled = false;
        }

        this._activeSkeleton = skeletonAnimation;
        this._activeSkeleton.GetComponent<Renderer>().enabled = true;
    }

    public void SetSkeletonForDirection(Direction direction) {
        // South shows front, North shows back, East and West show side; any other value leaves the
        // active skeleton unchanged.
        switch (direction) {
            case Direction.South:
                this.SetToFrontSkeleton();
                return;
            case Direction.North:
                this.SetToBackSkeleton();
                return;
            case Direction.East:
            case Direction.West:
                this.SetToSideSkeleton();
                return;
        }
    }

    public void SetToFrontSkeleton() {
        this.SetSkeletonDisplay(this.frontSkeleton);
    }

    public void SetToBackSkeleton() {
        this.SetSkeletonDisplay(this.backSkeleton);
    }

    public void SetToSideSkeleton() {
        this.SetSkeletonDisplay(this.sideSkeleton);
    }
}
