/*
 * Keeps a health value that starts full in Awake, shows it on the HealthBar in Start, and drops by
 * testDamage, clamped at zero, on each TestTakeDmg call.
 */
using UnityEngine;

public class PlayerVitals : MonoBehaviour
{
    [SerializeField] private HealthBar healthBar;
    [SerializeField] private float maxHealth = 100f;
    [SerializeField] private float testDamage = 10f;

    private float currentHealth;

    public bool isAlive => currentHealth > 0;

    void Awake()
    {
        currentHealth = maxHealth;
    }

    void Start()
    {
        healthBar.UpdateHealth(currentHealth, maxHealth);
    }

    public void TestTakeDmg()
    {
        currentHealth = Mathf.Max(currentHealth - testDamage, 0f);
        healthBar.UpdateHealth(currentHealth, maxHealth);
    }
}
