using AppCore;
using UnityEngine;


public class FeatureMap : MonoBehaviour
{
	public bool GetFeature3(App.Ipc.Vector3F position, out Color feature, bool interpolate = false)
	{
		return this.GetFeature2(new Vector2(position.X, position.Z), out feature, interpolate);
	}

	public bool GetFeature2(Vector2 position, out Color feature, bool interpolate = false)
	{
		if (GameLog.IsFlagSet(Audio.DebugFlags.NoFeatureMap) && this.Bitmap == null)
		{
			feature = Color.white;
			return true;
		}
		feature = default(Color);
		if (position.x < this.WorldMin.x || position.x >= this.WorldMax.x || position.y < this.WorldMin.y || position.y >= this.WorldMax.y)
		{
			return false;
		}
		float num = (position.x - this.WorldMin.x) / this.WorldWidth * (float)this.BitmapWidth;
		float num2 = (position.y - this.WorldMin.y) / this.WorldHeight * (float)this.BitmapHeight;
		int num3 = (int)num;
		int num4 = (int)num2;
		if (this.FlipHorizontal)
		{
			num3 = (int)App.Ipc.MathUtil.Abs((float)(num3 - (this.Bitmap.width - 1)));
		}
		if (this.FlipVertical)
		{
			num4 = (int)App.Ipc.MathUtil.Abs((float)(num4 - (this.Bitmap.height - 1)));
		}
		if (num3 < 0 || num3 >= this.BitmapWidth || num4 < 0 || num4 >= this.BitmapHeight)
		{
			GameLog.LogError("FeatureMap::GetFeature() bad coords", null);
			return false;
		}
		if (interpolate)
		{
			Color[,] array = new Color[2, 2];
			array[0, 0] = this.Bitmap.GetPixel(num3, num4);
			if (num3 < this.BitmapWidth - 1)
			{
				array[1, 0] = this.Bitmap.GetPixel(num3 + 1, num4);
			}
			else
			{
				array[1, 0] = array[0, 0];
			}
			if (num3 < this.BitmapWidth - 1 && num4 < this.BitmapHeight - 1)
			{
				array[1, 1] = this.Bitmap.GetPixel(num3 + 1, num4 + 1);
			}
			else
			{
				array[1, 1] = array[1, 0];
			}
			if (num4 < this.BitmapHeight - 1)
			{
				array[0, 1] = this.Bitmap.GetPixel(num3, num4 + 1);
			}
			else
			{
				array[0, 1] = array[0, 0];
			}
			float num5 = this.FlipHorizontal ? ((float)((int)num) + 1f - num) : (num - (float)((int)num));
			float num6 = this.FlipVertical ? ((float)((int)num2) + 1f - num2) : (num2 - (float)((int)num2));
			feature = (array[0, 0] * (1f - num5) + array[1, 0] * num5) * (1f - num6) + (array[0, 1] * (1f - num5) + array[1, 1] * num5) * num6;
		}
		else
		{
			feature = this.Bitmap.GetPixel(num3, num4);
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
