using UnityEngine;
using UnityEngine.EventSystems;

public class TargetUpdater : MonoBehaviour
{
    /// <summary>
    /// Both values are read from the singletons on each access, so a click uses the sprite the
    /// raycaster last hit.
    /// </summary>
    SpriteRenderer lastRend => Raycaster.getInstance.lastRend;
    bool isMultiTarget => PipelineRequester.getInstance.GetIsMultiTarget;

    void Update()
    {
        // In play mode a left click on a sprite, not over the UI, offers it for regeneration.
        if (ModeSwitcher.Instance.isEditMode || !Input.GetMouseButtonDown(0) || !lastRend || EventSystem.current.IsPointerOverGameObject()) return;
        TargetUpdaterUI.getInstance.Open(lastRend, lastRend.gameObject.GetCleanName(), isMultiTarget);
    }
}
