using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private Text health;

    public void UpdateHealth(float cHealth, float mHealth)
    {
        if (health != null)
            health.text = cHealth.ToString("F0") + "/" + mHealth.ToString("F0");

        if (slider != null)
        {
            float fillValue = cHealth / mHealth;
            fillValue = Mathf.Clamp(fillValue, 0f, 1f);

            slider.value = fillValue;
        }
    }
}
