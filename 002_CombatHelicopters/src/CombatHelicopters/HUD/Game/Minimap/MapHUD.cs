#if !DEDICATED_SERVER
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Photon;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace CombatHelicopters.HUD.Game.Minimap
{
    public class MapHUD : ModernBehaviour
    {
        [SerializeField]
        private Image MapImage;
        [SerializeField]
        private Image BigMapImage;
        [SerializeField]
        private GameObject MinimapRoot;

        public UnityEvent MapHUDWasLoaded = new UnityEvent();

        private Vector2 _mapSize;
        private Vector2 _bigMapSize;
        private Rect _mapBounds;

        private void Awake()
        {
            if (PhotonLauncher.LevelIsLoading)
                PhotonLauncher.LoadingWasCompleted.AddListener(InitializeMap);
            else
                InitializeMap();
        }

        private void OnDestroy()
        {
            PhotonLauncher.LoadingWasCompleted.RemoveListener(InitializeMap);
        }

        public Vector2 GetMapSize()
        {
            return _mapSize;
        }

        public Rect GetMapBounds()
        {
            return _mapBounds;
        }

        private void InitializeMap()
        {
            if (MinimapInfo.Ref == null)
                return; // Fix Dedicated Editor.

            var texture = MinimapInfo.Ref.minimapTex;
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

            MapImage.sprite = sprite;
            _mapSize.y = MapImage.GetComponent<RectTransform>().rect.height;
            _mapSize.x = _mapSize.y * sprite.bounds.size.x / sprite.bounds.size.y;

            _mapBounds = new Rect(MapBound.Kill.MinX, MapBound.Kill.MinZ, MapBound.Kill.MaxX - MapBound.Kill.MinX, MapBound.Kill.MaxZ - MapBound.Kill.MinZ);
            Debug.Log("MapSize = " + _mapSize);

            BigMapImage.overrideSprite = GameData.GetTacticalMapPicture();
            var bigSprite = BigMapImage.overrideSprite;
            _bigMapSize.y = BigMapImage.GetComponent<RectTransform>().rect.height;
            _bigMapSize.x = _bigMapSize.y * bigSprite.bounds.size.x / bigSprite.bounds.size.y;

            Debug.Log("BigMapSize = " + _bigMapSize);

            MapHUDWasLoaded.Invoke();
        }

        public void ShowMinimap(bool val)
        {
            MinimapRoot.SetActive(val);
        }

        public Vector2 TransformToUI(Vector3 coord, bool big = false)
        {
            return TransformToUI(coord.GetXZ(), big);
        }

        private Vector2 TransformToUI(Vector2 coord, bool big = false)
        {
            var point = coord - _mapBounds.min;

            if (big)
                return new Vector2(_bigMapSize.x * (point.x / _mapBounds.width - 0.5f), _bigMapSize.y * (point.y / _mapBounds.height - 0.5f));
            else
                return new Vector2(_mapSize.x * (point.x / _mapBounds.width - 0.5f), _mapSize.y * (point.y / _mapBounds.height - 0.5f));
        }

        public Vector2 GetMapGridCoordinates(Vector3 coord, bool big = false)
        {
            Vector2 uiPosition = TransformToUI(coord, big);
            uiPosition.x += 0.5f * (big ? _bigMapSize.x : _mapSize.x);
            uiPosition.y += 0.5f * (big ? _bigMapSize.y : _mapSize.y);
            //координаты от нижнего левого угла, перевод в прямые координаты
            uiPosition.y = (big ? _bigMapSize.y : _mapSize.y) - uiPosition.y;

            var cellWidth = big ? _bigMapSize.x / 10 : _mapSize.x / 10;
            var cellHeight = big ? _bigMapSize.y / 10 : _mapSize.y / 10;
            int row = Mathf.CeilToInt(uiPosition.x / cellWidth);
            int column = Mathf.CeilToInt(uiPosition.y / cellHeight);
            column *= 10;
            return new Vector2(row, column);
        }

        public List<Vector2> TransformToGridUIBlock(Vector3 coord, bool big = false)
        {
            var list = new List<Vector2>();
            
            var cellWidth = big ? _bigMapSize.x / 10 : _mapSize.x / 10;
            var cellHeight = big ? _bigMapSize.y / 10 : _mapSize.y / 10;
            var uiPosition = TransformToUI(coord, big);

            var cellCenter = TransformToGridUI(uiPosition, big);
            list.Add(cellCenter);

            var blockBorderSize = 0.3f;
            var offsetWidth = false;
            var offsetHeight = false;
            bool nearestBorderHeight = Mathf.Abs(cellCenter.x - uiPosition.x) > cellWidth * blockBorderSize;
            if (nearestBorderHeight)
            {
                float difference = uiPosition.x - cellCenter.x;
                float direction = Mathf.Sign(difference);
                list.Add(TransformToGridUI(uiPosition + new Vector2(direction * cellWidth * blockBorderSize, 0), big));
                offsetWidth = true;
            }

            bool nearestBorderWidth = Mathf.Abs(cellCenter.y - uiPosition.y) > cellHeight * blockBorderSize;
            if (nearestBorderWidth)
            {
                float difference = uiPosition.y - cellCenter.y;
                float direction = Mathf.Sign(difference);
                list.Add(TransformToGridUI(uiPosition + new Vector2(0, direction * cellHeight * blockBorderSize), big));
                offsetHeight = true;
            }

            if (offsetWidth && offsetHeight)
            {
                var differenceY = uiPosition.y - cellCenter.y;
                var differenceX = uiPosition.x - cellCenter.x;
                var directionY = Mathf.Sign(differenceY);
                var directionX = Mathf.Sign(differenceX);

                list.Add(TransformToGridUI(uiPosition + new Vector2(directionX * cellWidth * blockBorderSize, directionY * cellHeight * blockBorderSize), big));
            }

            return list;
        }

        public Vector2 TransformToGridUI(Vector2 uiPosition, bool big = false)
        {
            float cellWidth = big ? _bigMapSize.x / 10 : _mapSize.x / 10;
            float cellHeight = big ? _bigMapSize.y / 10 : _mapSize.y / 10;
            return new Vector2(Mathf.FloorToInt(uiPosition.x / cellWidth) * cellWidth + cellWidth / 2, Mathf.FloorToInt(uiPosition.y / cellHeight) * cellHeight + cellHeight / 2);
        }
    }
}
#endif
