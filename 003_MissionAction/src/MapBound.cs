/*
 * Marker components placed in a scene each feed their position into one of three static XZ
 * rectangles (Kill, Warning or OffsetKill) during Awake. The first Start to run after that fills
 * in defaults: a ±3000 square if Kill has fewer than two points, and Warning falling back to Kill.
 * IsOutsideKillBounds then tests positions against OffsetKill when it is set, otherwise against
 * Kill. The first marker destroyed after the check replaces all three with empty rectangles for
 * the next scene.
 */
using System;
using Beebyte.Obfuscator;
using UnityEngine;

[SkipRename]
public class MapBound : MonoBehaviour
{
	[SkipRename]
	public class Bound
	{
		[SkipRename]
		public float MinX { get; private set; }

		[SkipRename]
		public float MaxX { get; private set; }

		[SkipRename]
		public float MinZ { get; private set; }

		[SkipRename]
		public float MaxZ { get; private set; }

		/// <summary>
		/// For example, a 6000 by 6000 area gives about 8485.
		/// </summary>
		public float Diagonal
		{
			get
			{
				return Mathf.Sqrt(Mathf.Pow(Mathf.Abs(MaxX - MinX), 2f) + Mathf.Pow(Mathf.Abs(MaxZ - MinZ), 2f));
			}
		}
		private int PointsSet;
    
        /// <summary>
        /// The first point sets both min and max. Each later point widens the box and marks it
        /// initialized, so at least two points are needed.
        /// </summary>
        public void Update(Vector3 point)
        {
            switch (PointsSet)
            {
                case 0:
                    MaxX = (MinX = point.x);
                    MaxZ = (MinZ = point.z);
    
                    PointsSet = 1;
                    break;
                default:
                    MinX = Mathf.Min(MinX, point.x);
                    MaxX = Mathf.Max(MaxX, point.x);
                    MinZ = Mathf.Min(MinZ, point.z);
                    MaxZ = Mathf.Max(MaxZ, point.z);
    
                    PointsSet = 2;
                    break;
            }
        }

		public bool IsInitialized()
		{
			return PointsSet == 2;
		}

		public bool IsOutside(Vector3 pos)
		{
			return pos.x < MinX || pos.x > MaxX || pos.z < MinZ || pos.z > MaxZ;
		}

		public Bounds GetBounds()
		{
            // The height is fixed, so the box spans y 0 to 300 whatever the markers' y values are.
            const float Height = 300f;
			return new Bounds(new Vector3((MaxX + MinX) / 2f, Height / 2f, (MaxZ + MinZ) / 2f), new Vector3(MaxX - MinX, Height, MaxZ - MinZ));
		}
	}

	public static bool IsOutsideKillBounds(Vector3 pos)
	{
		if (OffsetKill.IsInitialized())
		{
			return OffsetKill.IsOutside(pos);
		}
		return Kill.IsOutside(pos);
	}

	public static Bound Kill = new Bound();
    public static Bound Warning = new Bound();
    public static Bound OffsetKill = new Bound();

	private static bool CheckCompleted = false;

	public enum PointType
	{
		Kill,
		Warning,
		OffsetKill
	}

	[SkipRename]
	[SerializeField]
	private PointType Type;

	private void Awake()
	{
        Init();
	}

    private void Start()
    {
        // Only the first Start runs the check, after the markers have added their points in Awake.
        if (CheckCompleted) return;

        if (!Kill.IsInitialized())
        {
            Debug.LogError("Map Kill bounds are not initialized!");
            Kill.Update(new Vector3(-3000, 0f, -3000));
            Kill.Update(new Vector3( 3000, 0f,  3000));
        }

        if (!Warning.IsInitialized())
        {
            Debug.LogWarning("Map Warning bounds are not initialized!");
            // Warning now shares the same Bound object as Kill, not a copy of it.
            Warning = Kill;
        }

        CheckCompleted = true;
    }

    private void OnDestroy()
    {
        // Only the first destroyed marker resets the bounds, because it also clears the flag that
        // later markers check.
        if (CheckCompleted)
        {
            CheckCompleted = false;
            Kill = new Bound();
            Warning = new Bound();
            OffsetKill = new Bound();
        }
    }

	public void Init()
	{
		switch (Type)
		{
		case PointType.Kill:
			Kill.Update(transform.position);
			break;
		case PointType.Warning:
			Warning.Update(transform.position);
			break;
        case PointType.OffsetKill:
			OffsetKill.Update(transform.position);
			break;
		default:
			Debug.LogError("Unsupported point type: " + Type);
			break;
		}
	}
}
