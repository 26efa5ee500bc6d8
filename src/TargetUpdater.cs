using UnityEngine;

public class TargetUpdater : MonoBehaviour
{
    SpriteRenderer lastRend => Raycaster.getInstance.lastRend;
    bool isMultiTarget => PipelineRequester.getInstance.GetIsMultiTarget;
}
