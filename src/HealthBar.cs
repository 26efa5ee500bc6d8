/*
 * Shows current and maximum health as text and as a slider fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private Text health;

    public void UpdateHealth(float currentHealth, float maxHealth)
    {
        if (health != null)
            health.text = currentHealth.ToString("F0") + "/" + maxHealth.ToString("F0");

        if (slider != null)
        {
            // The ratio is clamped to 0..1, so 30 of 120 gives 0.25 with the text "30/120", and
            // 150 of 100 gives 1.
            float fillValue = currentHealth / maxHealth;
            fillValue = Mathf.Clamp(fillValue, 0f, 1f);

            slider.value = fillValue;
        }
    }
}
