using UnityEngine;

namespace Audio
{
	// The owner that assets are loaded for: every node of the state tree.
	public class AssetContext : MonoBehaviour
	{
	}
}
