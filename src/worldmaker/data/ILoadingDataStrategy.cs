/*
 * Tile-loading strategy. For each tile it builds request and cache URLs and the disk, built-in and
 * workshop file paths. It caches raw responses, processes tile bytes along with their grid
 * indices, and is told when loading starts and ends.
 */
using System.IO;
using com.drarezo.utilities;

namespace com.drarezo.worldmaker.data {
    public interface ILoadingDataStrategy {
        int LoadedTiles { get; }

        void CacheResponse(GeoTile geoTile, byte[] result);
        void ProcessData(byte[] data, int i, int j, bool download, int total);
        string GenerateRequestURL(GeoTile geoTile);
        string CacheRequestURL(GeoTile geoTile);
        string FilePathDisk(GeoTile geoTile);
        string FilePathBuiltin(GeoTile geoTile);
        string FilePathWorkshop(GeoTile geoTile, DirectoryInfo dir);
        void OnLoadingStart();
        void OnLoadingEnd(bool tilesFromDisk, bool tilesFromServer, GeoTile topLeft, GeoTile bottomRightPlusTile);
    }
}
