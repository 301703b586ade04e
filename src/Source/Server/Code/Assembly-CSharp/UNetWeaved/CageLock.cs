/*
 * Drives a cage entity that holds another entity, cagedEntity. When taken from the pool, it gives
 * a caged rabbit the queen skin and, outside build mode, starts a coroutine that keeps showing
 * random localized help lines. Pooling stops that coroutine, and DisplayThankYouMessage replaces
 * it with a single thanks line. It also sets custom sort orders so the cage's separated mesh parts
 * layer around the caged entity.
 */
using BravoNo;
using Spine;
using Spine.Unity.Modules;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class CageLock : EntityComponent, ISortedRendererListener
{
    const string ANIMATION_NAME_HELP = "help_south";

    public LevelEntity cagedEntity;
    float _cagedRabbitTextDuration = 5;

    /// <summary>
    /// RangeInt takes a start and a length, so this spans 8 to 20. The int Random.Range call below
    /// excludes the end, which gives whole-second waits of 8 to 19.
    /// </summary>
    RangeInt _cagedRabbitTextInterval = new RangeInt(8, 12);
    string[] _cagedRabbitHelpTexts;
    string[] _cagedRabbitThanksTexts;
    Coroutine _messageDisplayRoutine;

    void Awake()
    {
        // Each localized string packs several variants separated by '#', and one is picked at
        // random for each message.
        _cagedRabbitHelpTexts = I2.Loc.ScriptLocalization.Gameplay.CAGED_RABBIT_HELP_TEXT.Split('#');
        _cagedRabbitThanksTexts = I2.Loc.ScriptLocalization.Gameplay.CAGED_RABBIT_THANKS_TEXT.Split('#');
    }

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        // Only a caged rabbit gets the queen skin and help messages; other caged entities still
        // get the spawn animation below when an environment exists.
        if (cagedEntity.GetComponent<RabbitComponent>() != null)
        {
            cagedEntity.skinComponent.SetSkin("queen");
            if (!LevelContext.Instance.isBuildMode)
            {
                // The handle is kept so OnPool and DisplayThankYouMessage can stop this routine.
                _messageDisplayRoutine = StartCoroutine(DisplayHelpMessageRoutine());
            }
        }
        if (entity.environment != null)
        {
            cagedEntity.skeletonAnimationComponent.PlaySpawnAnimationThenIdle(false);
        }
    }

    public override void OnPool()
    {
        base.OnPool();

        if (_messageDisplayRoutine != null)
        {
            StopCoroutine(_messageDisplayRoutine);
            _messageDisplayRoutine = null;
        }
    }

    IEnumerator DisplayHelpMessageRoutine()
    {
        cagedEntity.DisplayMessage(_cagedRabbitHelpTexts.RandomObject(), _cagedRabbitTextDuration, AppInitializer.ColorPalette?.lightTextColor);
        // The loop runs until the caged entity is gone or this entity loses its environment. Each
        // pass waits, switches to the looping help animation with a 0.2 s mix, then shows a
        // message and returns to idle.
        while (cagedEntity != null && entity.environment != null)
        {
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(_cagedRabbitTextInterval.start, _cagedRabbitTextInterval.end));
            var trackEntry = cagedEntity.SetAnimation(Constants.AnimationTrack.Primary, ANIMATION_NAME_HELP, true);
            trackEntry.MixDuration = 0.2f;
            yield return DisplayMessage(_cagedRabbitHelpTexts.RandomObject());
        }
    }

    IEnumerator DisplayMessage(string message)
    {
        cagedEntity.DisplayMessage(message, _cagedRabbitTextDuration, AppInitializer.ColorPalette?.lightTextColor);
        // A realtime wait, so message timing ignores Time.timeScale.
        yield return new WaitForSecondsRealtime(_cagedRabbitTextDuration);
        var trackEntry = cagedEntity.skeletonAnimationComponent.PlayIdleAnimation();
        trackEntry.MixDuration = 0.2f;
    }

    public void DisplayThankYouMessage()
    {
        if (_messageDisplayRoutine != null)
        {
            // The help loop is stopped first so it cannot start another message after the thanks
            // line; the same handle is then reused for the one-shot routine.
            StopCoroutine(_messageDisplayRoutine);
        }
        _messageDisplayRoutine = StartCoroutine(DisplayMessage(_cagedRabbitThanksTexts.RandomObject()));
    }

    void ISortedRendererListener.OnSortedRenderersDidUpdate(Dictionary<Renderer, SortedRenderer> sortedRendererByRenderer)
    {
        var skeletomRenderSeparator = entity.skeletonAnimationComponent.skeletonRenderSeparator;
        // List order sets each part's offset in the sort function below.
        var meshRenderers = skeletomRenderSeparator.partsRenderers.Select(pr => pr.MeshRenderer).ToList();
        for (int i = 0; i < skeletomRenderSeparator.partsRenderers.Count; i++)
        {
            var meshRenderer = skeletomRenderSeparator.partsRenderers[i].MeshRenderer;
            // Throws KeyNotFoundException if a part renderer is not in the dictionary.
            var sortedRenderer = sortedRendererByRenderer[meshRenderer];
            sortedRenderer.CustomSortOrder = (theRenderer) =>
            {
                var meshRenderer_ = theRenderer as MeshRenderer;
                int index = meshRenderers.IndexOf(meshRenderer_);
                var originalSortingOrder = entity.sorter.sortingOrder;
                // Refreshes the caged entity's order first, so the comparison below uses its
                // current value.
                cagedEntity.sorter.UpdateSortingOrder();

                // For example, a cage order of 10 and a caged order of 10 give min(9, 10) = 9 for
                // part 0.
                if (index == 0)
                {
                    // The cage bottom should always be rendered below the caged entity
                    return Mathf.Min(cagedEntity.sorter.sortingOrder - 1, originalSortingOrder);
                }
                else
                {
                    // For example, a base order of 10 puts part 2 at order 12.
                    return originalSortingOrder + index;
                }
            };
        }
    }

    void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool retval = new bool();
        bool result = base.OnSerialize(writer, forceAll);
        {
            // retval stays false, so the result is the base class's; this component writes no
            // state of its own.
            return retval | result;
        }
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
