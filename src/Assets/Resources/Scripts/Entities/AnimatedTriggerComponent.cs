/*
 * Plays a Spine enter animation when a 2D trigger is entered and an exit animation when it is
 * left. A four-value state keeps a repeated enter or exit from restarting the animation. The
 * completion callbacks move the state to On or Off.
 */
using Spine.Unity;
using UnityEngine;
using BravoNo;

public class AnimatedTriggerComponent : MonoBehaviour
{
    [SpineAnimation]
    public string triggerEnterAnimationName;

    [SpineAnimation]
    public string triggerExitAnimationName;

    private SkeletonAnimation _skeleton;

    private enum AnimationState
    {
        Off,
        AnimatingOn,
        On,
        AnimatingOff
    }

    private AnimationState _animationState = AnimationState.Off;

    // Start is called before the first frame update
    void Start()
    {
        _skeleton = GetComponent<SkeletonAnimation>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Only Off or AnimatingOff lets an enter begin, so an enter can cut into an exit still
        // playing, and an exit can cut into an enter.
        if (_animationState == AnimationState.AnimatingOn || _animationState == AnimationState.On)
        {
            return;
        }

        _animationState = AnimationState.AnimatingOn;
        _skeleton.SetAnimation(0, triggerEnterAnimationName, () =>
        {
            _animationState = AnimationState.On;
        });
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (_animationState == AnimationState.AnimatingOff || _animationState == AnimationState.Off)
        {
            return;
        }

        _animationState = AnimationState.AnimatingOff;
        _skeleton.SetAnimation(0, triggerExitAnimationName, () =>
        {
            _animationState = AnimationState.Off;
        });
    }
}
