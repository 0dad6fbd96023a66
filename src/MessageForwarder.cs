/*
 * Relays a visibility string as a SetAppVisibility message on this object.
 */
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class MessageForwarder : MonoBehaviour
{
	private void A(string visibility)
	{
		base.SendMessage("SetAppVisibility", (object)visibility);
	}
}
