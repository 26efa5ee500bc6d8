using UnityEngine;
using UnityEngine.Tilemaps;

namespace DungeonProcGen
{
    /// <summary>
    /// A dungeon scene's tilemap and the tile painted on it.
    /// </summary>
    public class DungeonMapGenerator : MonoBehaviour
    {
        public static DungeonMapGenerator getInstance;

        [SerializeField] private Tilemap tilemap;
        [SerializeField] private TileBase testTile;

        public Tilemap getTilemap => tilemap;
        public TileBase getTestTile => testTile;

        void Awake()
        {
            getInstance = this;
        }
    }
}
