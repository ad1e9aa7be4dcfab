using System.Collections.Generic;

/// <summary>
/// Finds a cheapest path over nation connections, where entering a nation costs its troop count.
/// </summary>
public class Dijkstra {
    public class DijkstraNode {
        public Nation nation;
        public DijkstraNode nodeUsedToReachThisNode;
        public float g;

        public DijkstraNode(Nation nation) {
            this.nation = nation;
        }

    }

    List<DijkstraNode> toExploreList = new List<DijkstraNode>();
    List<DijkstraNode> shortestPathTree = new List<DijkstraNode>();

    public Dijkstra() {
    }

    /// <summary>
    /// Returns nodes from the given end back to the search start, so the first item is the player's
    /// nation and the last is the destination.
    /// </summary>
    private List<Nation> ReconstructPath(DijkstraNode endNode) {

        var retList = new List<Nation>(10);
        DijkstraNode node = endNode;
        do {
            retList.Add(node.nation);
            node = node.nodeUsedToReachThisNode;
        } while (node != null);

        return retList;
    }

    private DijkstraNode FindDijkstraNodeWithNation(Nation nation, List<DijkstraNode> list) {
        foreach (DijkstraNode node in list) {
            if (node.nation == nation) {
                return node;
            }
        }
        return null;
    }

    // Calculer un path à partir du noeud destination vers n'importe quel autre noeud appartenant au player (au lieu de calculer un path pour chaque node du joueur).
    public List<Nation> PathToNation(Nation destination, Player player) {
        // find path
        toExploreList.Clear();
        shortestPathTree.Clear();
        
        DijkstraNode node = new DijkstraNode(destination);
        
        toExploreList.Add(node);
        
        while (toExploreList.Count > 0) {
            // Takes the lowest cost queued node, so the first owned nation reached is the cheapest.
            DijkstraNode currentNode = toExploreList[0];
            foreach (DijkstraNode queued in toExploreList) {
                if (queued.g < currentNode.g) {
                    currentNode = queued;
                }
            }
            // If the destination itself is owned, the path is just that one nation.
            if (currentNode.nation.Owner == player) {
                // We found the destination node
                return ReconstructPath(currentNode);
            }
            toExploreList.Remove(currentNode);
            shortestPathTree.Add(currentNode);
            
            foreach (Nation connection in currentNode.nation.connections) {
                DijkstraNode newNode = FindDijkstraNodeWithNation(connection, shortestPathTree);
                if (newNode != null) { // has been already explored
                    continue;
                }
                
                newNode = FindDijkstraNodeWithNation(connection, toExploreList);
                
                // Cost of a step is the troops of the nation entered; e.g. 0 -> 3 troops -> 5
                // troops sums to 8.
                float tentativeGScore = currentNode.g + connection.Troops;
                
                if (newNode == null) {
                    // new node is being discovered to be explored
                    newNode = new DijkstraNode(connection);
                    newNode.g = tentativeGScore;
                    newNode.nodeUsedToReachThisNode = currentNode;
                    toExploreList.Add(newNode);
                } else { // already existing node
                    if (tentativeGScore < newNode.g) {
                        newNode.nodeUsedToReachThisNode = currentNode;
                        newNode.g = tentativeGScore;
                    }
                }
            }
            
        }
        // Null when no owned nation is reachable through connections.
        return null;
    }   

}
