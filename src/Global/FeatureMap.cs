/*
 * Samples a texture laid over the world's XZ plane. Awake takes the world-space bounding rectangle
 * of this object's mesh. GetFeature maps a world position into that rectangle, picks the matching
 * pixel (optionally mirrored on either axis) and returns its color, blended from four neighbours
 * when asked. GetFeature relies on Awake having filled the bounds and bitmap sizes. If Awake stops
 * early, the bounds stay zero and every lookup returns false.
 */
using AppCore;
using UnityEngine;


public class FeatureMap : MonoBehaviour
{
	/// <summary>
	/// Drops the height and uses X and Z as the 2D lookup position.
	/// </summary>
	public bool GetFeature(App.Ipc.Vector3F position, out Color feature, bool interpolate = false)
	{
		return this.GetFeature(new Vector2(position.X, position.Z), out feature, interpolate);
	}

	public bool GetFeature(Vector2 position, out Color feature, bool interpolate = false)
	{
		// With the debug flag set and no texture assigned, every lookup reports plain white, so
		// callers still get a usable value.
		if (GameLog.IsFlagSet(Audio.DebugFlags.NoFeatureMap) && this.Bitmap == null)
		{
			feature = Color.white;
			return true;
		}
		feature = default(Color);
		// Bounds are half-open, so a position exactly on WorldMax counts as outside.
		if (position.x < this.WorldMin.x || position.x >= this.WorldMax.x || position.y < this.WorldMin.y || position.y >= this.WorldMax.y)
		{
			return false;
		}
		// Scales the offset into pixel units; for example, WorldMin.x 0, WorldWidth 100,
		// BitmapWidth 256 and x 50 give pixelX 128.
		float pixelX = (position.x - this.WorldMin.x) / this.WorldWidth * this.BitmapWidth;
		float pixelY = (position.y - this.WorldMin.y) / this.WorldHeight * this.BitmapHeight;
		int column = (int)pixelX;
		int row = (int)pixelY;
		// Mirroring maps column c to width-1-c, so in a 256-wide bitmap column 128 becomes 127.
		if (this.FlipHorizontal)
		{
			column = (int)App.Ipc.MathUtil.Abs(column - (this.Bitmap.width - 1));
		}
		if (this.FlipVertical)
		{
			row = (int)App.Ipc.MathUtil.Abs(row - (this.Bitmap.height - 1));
		}
		if (column < 0 || column >= this.BitmapWidth || row < 0 || row >= this.BitmapHeight)
		{
			GameLog.LogError("FeatureMap::GetFeature() bad coords", null);
			return false;
		}
		// Bilinear blend of the pixel and its right, upper and diagonal neighbours. A neighbour
		// past the last column or row repeats the nearest pixel already sampled.
		if (interpolate)
		{
			Color[,] array = new Color[2, 2];
			array[0, 0] = this.Bitmap.GetPixel(column, row);
			if (column < this.BitmapWidth - 1)
			{
				array[1, 0] = this.Bitmap.GetPixel(column + 1, row);
			}
			else
			{
				array[1, 0] = array[0, 0];
			}
			if (column < this.BitmapWidth - 1 && row < this.BitmapHeight - 1)
			{
				array[1, 1] = this.Bitmap.GetPixel(column + 1, row + 1);
			}
			else
			{
				array[1, 1] = array[1, 0];
			}
			if (row < this.BitmapHeight - 1)
			{
				array[0, 1] = this.Bitmap.GetPixel(column, row + 1);
			}
			else
			{
				array[0, 1] = array[0, 0];
			}
			// The weight is the fractional pixel position, reversed on a mirrored axis; pixelX
			// 128.25 gives 0.25 unmirrored and 0.75 mirrored.
			float weightX = this.FlipHorizontal ? ((int)pixelX + 1f - pixelX) : (pixelX - (int)pixelX);
			float weightY = this.FlipVertical ? ((int)pixelY + 1f - pixelY) : (pixelY - (int)pixelY);
			feature = (array[0, 0] * (1f - weightX) + array[1, 0] * weightX) * (1f - weightY) + (array[0, 1] * (1f - weightX) + array[1, 1] * weightX) * weightY;
		}
		else
		{
			feature = this.Bitmap.GetPixel(column, row);
		}
		return true;
	}

	public void Awake()
	{
		GameObject gameObject = base.gameObject;
		if (this.Bitmap == null)
		{
			GameLog.Error("FeatureMap: Bitmap is missing");
			return;
		}
		this.BitmapWidth = this.Bitmap.width;
		this.BitmapHeight = this.Bitmap.height;
		MeshFilter component = gameObject.GetComponent<MeshFilter>();
		if (component == null)
		{
			GameLog.Error("FeatureMap: mapObject doesn't contain a MeshFilter");
			return;
		}
		// Seeds both min and max with the first vertex; in these Vector2 fields, y holds world z
		// throughout.
		Vector3 vector = gameObject.transform.TransformPoint(component.sharedMesh.vertices[0]);
		this.WorldMin.x = (this.WorldMax.x = vector.x);
		this.WorldMin.y = (this.WorldMax.y = vector.z);
		for (int i = 1; i < component.sharedMesh.vertices.Length; i++)
		{
			vector = gameObject.transform.TransformPoint(component.sharedMesh.vertices[i]);
			if (vector.x > this.WorldMax.x)
			{
				this.WorldMax.x = vector.x;
			}
			if (vector.x < this.WorldMin.x)
			{
				this.WorldMin.x = vector.x;
			}
			if (vector.z > this.WorldMax.y)
			{
				this.WorldMax.y = vector.z;
			}
			if (vector.z < this.WorldMin.y)
			{
				this.WorldMin.y = vector.z;
			}
		}
		this.WorldOrigin = this.WorldMin;
		// Cell size is world extent per texel; for example, 100 units over 256 pixels is about
		// 0.39.
		this.CellSize.x = (this.WorldMax.x - this.WorldMin.x) / (float)this.Bitmap.width;
		this.CellSize.y = (this.WorldMax.y - this.WorldMin.y) / (float)this.Bitmap.height;
		this.InverseCellSize.x = 1f / this.CellSize.x;
		this.InverseCellSize.y = 1f / this.CellSize.y;
		this.WorldWidth = this.WorldMax.x - this.WorldMin.x;
		this.WorldHeight = this.WorldMax.y - this.WorldMin.y;
	}

	public Texture2D Bitmap;

	protected int BitmapHeight;

	protected Vector2 InverseCellSize;

	protected int BitmapWidth;

	protected Vector2 WorldMax;

	protected Vector2 WorldMin;

	protected Vector2 WorldOrigin;

	protected int BitmapDepth;

	protected float WorldHeight;

	protected Vector2 CellSize;

	public bool FlipHorizontal = true;

	public bool FlipVertical = true;

	protected float WorldWidth;

	protected Color SentinelColor = new Color(-1f, -1f, -1f);

}
