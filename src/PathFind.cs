using System.Collections.Generic;

namespace PathFind
{
    /// <summary>
    /// Walk costs of a width x height map; a weight of 0 blocks the cell.
    /// </summary>
    public class Grid
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public float[,] weights { get; private set; }

        public Grid(int width, int height, float[,] weights)
        {
            this.width = width;
            this.height = height;
            this.weights = weights;
        }
    }

    public class Point
    {
        public int x;
        public int y;

        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class Pathfinding
    {
        /// <summary>
        /// Cells of a cheapest 4-way path from start to end, both included; empty when there is none.
        /// </summary>
        public static List<Point> FindPath(Grid grid, Point start, Point end)
        {
            List<Point> path = new List<Point>();
            if (!Open(grid, start.x, start.y) || !Open(grid, end.x, end.y)) return path;

            float[,] cost = new float[grid.width, grid.height];
            Point[,] from = new Point[grid.width, grid.height];
            for (int i = 0; i < grid.width; i++)
                for (int j = 0; j < grid.height; j++)
                    cost[i, j] = float.MaxValue;

            List<Point> open = new List<Point>();
            cost[start.x, start.y] = 0;
            open.Add(start);
            int[] dx = { 1, -1, 0, 0 };
            int[] dy = { 0, 0, 1, -1 };
            while (open.Count > 0)
            {
                // The cheapest open cell; among equals, the one added last.
                int best = 0;
                for (int i = 1; i < open.Count; i++)
                    if (cost[open[i].x, open[i].y] <= cost[open[best].x, open[best].y]) best = i;
                Point p = open[best];
                open.RemoveAt(best);
                float c = cost[p.x, p.y];
                if (p.x == end.x && p.y == end.y) break;
                for (int d = 0; d < 4; d++)
                {
                    int nx = p.x + dx[d], ny = p.y + dy[d];
                    if (!Open(grid, nx, ny)) continue;
                    float next = c + grid.weights[nx, ny];
                    if (next < cost[nx, ny])
                    {
                        if (cost[nx, ny] == float.MaxValue) open.Add(new Point(nx, ny));
                        cost[nx, ny] = next;
                        from[nx, ny] = p;
                    }
                }
            }

            if (cost[end.x, end.y] == float.MaxValue) return path;
            for (Point p = end; p != null; p = from[p.x, p.y]) path.Insert(0, p);
            return path;
        }

        static bool Open(Grid grid, int x, int y)
        {
            return x >= 0 && y >= 0 && x < grid.width && y < grid.height && grid.weights[x, y] > 0;
        }
    }
}
