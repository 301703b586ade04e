/*
 * Finds a shortest path for anything that supplies an IPathfinderDelegate. The delegate says which
 * coordinates can be entered and what extra they cost. Each call keeps its own open list, closed
 * set and node table, so calls share no state. Nodes link back through parent, and Path walks
 * those links to rebuild the route once the end is chosen.
 */
using System;
using System.Collections.Generic;

namespace BravoNo {
    public interface IPathfinderDelegate {
        bool CanWalkToCoordinate(Pathfinder pathfinder, Coordinate coordinate);
        int CostForCoordinate(Pathfinder pathfinder, Coordinate coordinate);
    }

    public class PathfinderNode {
        public Coordinate coordinate;
        public PathfinderNode parent;
        // Cost from the start, the delegate's cost of each coordinate entered included
        public int gCost;
        // Estimated cost to the end
        public int hCost;

        public int fCost {
            get { return gCost + hCost; }
        }
    }

    // A* search over the level's coordinates, moving in the four directions.
    public class Pathfinder {
        private readonly IPathfinderDelegate _delegate;

        public Pathfinder(IPathfinderDelegate pathfinderDelegate) {
            _delegate = pathfinderDelegate;
        }

        // The coordinates from start to end, both included; null when end cannot be reached.
        public List<PathfinderNode> FindPath(Coordinate startCoordinate, Coordinate endCoordinate) {
            // The start node has cost 0 so far, and its estimate is the Manhattan distance to the
            // end.
            var open = new List<PathfinderNode> { new PathfinderNode { coordinate = startCoordinate, hCost = Distance(startCoordinate, endCoordinate) } };
            var nodeByCoordinate = new Dictionary<Coordinate, PathfinderNode> { { startCoordinate, open[0] } };
            var closed = new HashSet<Coordinate>();

            while (open.Count > 0) {
                // A linear scan picks the open node with the lowest fCost; ties go to the lower
                // hCost, meaning the node nearer the end.
                PathfinderNode current = open[0];
                foreach (PathfinderNode node in open) {
                    if (node.fCost < current.fCost || (node.fCost == current.fCost && node.hCost < current.hCost)) {
                        current = node;
                    }
                }

                // The goal is tested when a node is chosen, not when it is first reached, so a
                // cheaper route found later can still replace its parent.
                if (current.coordinate == endCoordinate) {
                    return Path(current);
                }

                open.Remove(current);
                closed.Add(current.coordinate);

                foreach (Direction direction in DirectionHelper.Enumerator()) {
                    Coordinate coordinate = current.coordinate.CoordinateInDirection(direction);
                    if (closed.Contains(coordinate) || !_delegate.CanWalkToCoordinate(this, coordinate)) {
                        continue;
                    }

                    // Each step costs 1 plus the delegate's cost for the cell entered; for
                    // example, moving from gCost 3 into a cell of cost 2 gives 6.
                    int gCost = current.gCost + 1 + _delegate.CostForCoordinate(this, coordinate);
                    PathfinderNode neighbor;
                    if (!nodeByCoordinate.TryGetValue(coordinate, out neighbor)) {
                        // New nodes start at int.MaxValue, so the comparison below always accepts
                        // the first cost found.
                        neighbor = new PathfinderNode { coordinate = coordinate, hCost = Distance(coordinate, endCoordinate), gCost = int.MaxValue };
                        nodeByCoordinate[coordinate] = neighbor;
                        open.Add(neighbor);
                    }

                    if (gCost < neighbor.gCost) {
                        neighbor.gCost = gCost;
                        neighbor.parent = current;
                    }
                }
            }

            return null;
        }

        private static List<PathfinderNode> Path(PathfinderNode endNode) {
            var path = new List<PathfinderNode>();
            for (PathfinderNode node = endNode; node != null; node = node.parent) {
                // Parents lead from end to start, so inserting at the front puts the start first.
                path.Insert(0, node);
            }
            return path;
        }

        private static int Distance(Coordinate a, Coordinate b) {
            return Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y);
        }
    }
}
