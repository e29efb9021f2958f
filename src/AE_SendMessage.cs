using UnityEngine;

/// <summary>
/// Animation-event relay: an event on the animated object calls SendMessageToReciever with a
/// method name, which is then called on reciever (a screen that set itself as receiver).
/// </summary>
public class AE_SendMessage : MonoBehaviour
{
    public GameObject reciever;

    public void SendMessageToReciever(string methodName)
    {
        if (reciever != null)
            reciever.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
    }
}
