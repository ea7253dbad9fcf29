/*
 * Scene marker objects each add their position to one of three shared static rectangles in the XZ
 * plane, which are then used to test whether a position has left the play area. Each marker feeds
 * its point in Awake. The first Start to run fills in a default Kill rectangle or Warning
 * rectangle if one has fewer than two points. After that check, the first marker destroyed resets
 * all three rectangles.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class MapBound : MonoBehaviour
{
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

        public float Diagonal
        {
            get
            {
                // Both spans are squared, so Abs changes nothing; for the fallback 6000 by 6000
                // square the result is about 8485.
                return Mathf.Sqrt(Mathf.Pow(Mathf.Abs(MaxX - MinX), 2) + Mathf.Pow(Mathf.Abs(MaxZ - MinZ), 2));
            }
        }

        /// <summary>
        /// This is 0 before any point, 1 after the first point and 2 once a second point arrives;
        /// IsInitialized requires 2, so a bound with a single marker stays unusable.
        /// </summary>
        private int PointsSet;

        public void Update(Vector3 point)
        {
            switch (PointsSet)
            {
                case 0:
                    MinX = MaxX = point.x;
                    MinZ = MaxZ = point.z;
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
            // The box sits with its base at y 0, so its centre is at y 150 and it spans heights 0
            // to 300.
            const float Height = 300f;
            
            var bounds = new Bounds(
                new Vector3((MaxX + MinX) / 2, Height / 2, (MaxZ + MinZ) / 2),
                new Vector3(MaxX - MinX, Height, MaxZ - MinZ));
            return bounds;
        }
    }

    [SkipRename, SerializeField]
    private PointType Type;

    public static bool IsOutsideKillBounds(Vector3 pos)
    {
        // Once OffsetKill has at least two points it replaces Kill for this test.
        return OffsetKill.IsInitialized() ? OffsetKill.IsOutside(pos) : Kill.IsOutside(pos);
    }

    private void Awake()
    {
        Init();
    }

    private void Start()
    {
        if (CheckCompleted)
            return;

        if (!Kill.IsInitialized()) 
        {
            Debug.LogError("Map Kill bounds are not initialized!");
            Kill.Update(new Vector3(-3000, 0f, -3000));
            Kill.Update(new Vector3(3000, 0f, 3000));
        }

        if (!Warning.IsInitialized()) 
        {
            Debug.LogWarning("Map Warning bounds are not initialized!");
            // The assignment shares Kill's instance, so later Updates to either field change both.
            Warning = Kill;
        }

        CheckCompleted = true;
    }

    private void OnDestroy()
    {
        if (CheckCompleted)
        {
            // Clearing the flag means later OnDestroy calls skip the reset and the next Start
            // repeats the default checks.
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
