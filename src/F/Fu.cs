/*
 * Edit-mode component with an empty Awake, so it has no effect.
 */
using UnityEngine;

namespace F
{
	[ExecuteInEditMode]
	[ObfuscatorSkipMonoWarning]
	public class Fu : MonoBehaviour
	{
		public void Awake()
		{
		}
	}
}
