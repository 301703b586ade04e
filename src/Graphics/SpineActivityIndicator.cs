/*
 * Drives a busy indicator with a Spine skeleton on the same GameObject. Starting loops the chosen
 * animation on track 0, and stopping clears every track.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using BravoNo;

public class SpineActivityIndicator : MonoBehaviour, IActivityIndicator
{
    [SpineAnimation]
    public string animationName;

    SkeletonAnimation   _skeleton;
    public SkeletonAnimation skeleton
    {
        get
        {
            // The component is looked up once and then kept; it is looked up again only if the
            // stored reference compares equal to null.
            if (_skeleton == null)
                _skeleton   = GetComponent<SkeletonAnimation>();
            return _skeleton;
        }
    }

    void IActivityIndicator.StartActivity()
    {
        skeleton.SetAnimation(0, animationName, true /*loop*/);
    }

    void IActivityIndicator.StopActivity()
    {
        skeleton.state.ClearTracks();
    }
    
}
