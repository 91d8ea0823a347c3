using UnityEngine;
using UnityEngine.Events;

/// <summary>Raises mousePress when its object (through its collider) is pressed.</summary>
public class EffectHandler : MonoBehaviour
{
    public UnityEvent mousePress = new UnityEvent();

    private void OnMouseDown()
    {
        mousePress.Invoke();
    }
}
