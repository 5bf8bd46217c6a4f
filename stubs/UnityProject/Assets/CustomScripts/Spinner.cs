/*
 * Each Step call adds degreesPerStep to the Y rotation.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
    public float degreesPerStep = 15f;

    public void Step()
    {
        transform.eulerAngles = transform.eulerAngles + new Vector3(0, degreesPerStep, 0);
    }
}
