/*
 * A yes/no confirmation panel for regenerating one sprite. Open stores the renderer, name and
 * multi-target flag and then shows the panel. The yes button passes the stored renderer and name
 * to the pipeline requester, and either button clears the text and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetUpdaterUI : MonoBehaviour
{
    public static TargetUpdaterUI getInstance;

    [SerializeField] GameObject mainPanel;
    [SerializeField] Button yesButton;
    [SerializeField] Button noButton;
    [SerializeField] Text targetText;

    SpriteRenderer lastRend;
    string targetName;
    bool multiTarget;

    private void Awake()
    {
        // A static field holds the latest instance so other scripts can reach it; a second
        // instance would replace the first.
        getInstance = this;
    }

    void Start()
    {
        // Stays hidden until Open is called.
        mainPanel.SetActive(false);

        yesButton.onClick.AddListener(() =>
        {
            PipelineRequester.getInstance.DoTargetUpdate(lastRend, targetName);
            targetText.text = "";
            mainPanel.SetActive(false);
        });

        noButton.onClick.AddListener(() =>
        {
            targetText.text = "";
            mainPanel.SetActive(false);
        });
    }

    public void Open(SpriteRenderer lastRend, string targetName, bool multiTarget)
    {
        this.lastRend = lastRend;
        this.targetName = targetName;
        this.multiTarget = multiTarget;
        mainPanel.SetActive(true);
        targetText.text = targetName;
    }
}
