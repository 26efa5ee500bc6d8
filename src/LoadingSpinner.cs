using UnityEngine;

public class LoadingSpinner : MonoBehaviour
{
    public float baseSpeed = 360f; // Base rotation speed in degrees per second
    public float amplitude = 30f; // Amplitude of the sine wave that modulates the speed

    private float currentSpeed;
    private float timeOffset;
    private RectTransform rectTransform;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        currentSpeed = baseSpeed;
        // The random phase keeps several spinners from pulsing in step.
        timeOffset = Random.Range(0f, 2f * Mathf.PI); // Random phase offset
    }

    void Update()
    {
        // Speed swings once per second between baseSpeed ± amplitude, e.g. 330–390 degrees per
        // second with the defaults.
        currentSpeed = baseSpeed + Mathf.Sin((Time.time + timeOffset) * 2f * Mathf.PI) * amplitude;
        rectTransform.Rotate(Vector3.forward, currentSpeed * Time.deltaTime);
    }
}
