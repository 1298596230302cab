using UnityEngine;

namespace Audio
{
	// The owner that assets are loaded for: every node of the state tree, and the game's scene scripts.
	public class AssetContext : MonoBehaviour
	{
		public virtual void Awake()
		{
		}

		public virtual void OnEnable()
		{
		}

		public virtual void OnDisable()
		{
		}
	}
}
