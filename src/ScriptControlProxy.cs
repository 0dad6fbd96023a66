/*
 * Component that only holds a ControlNode reference for other code to read.
 */
using UnityEngine;

public class ScriptControlProxy : MonoBehaviour
{
	public ControlNode ControlNode;
}
